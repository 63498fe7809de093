/*
 * Internal builder that formats two endpoint paths into a fixed domain template and caches each
 * result. It has no domain switch and no reset, so both URLs stay as they were first built.
 */
namespace IxraNex.WebServer
{
    internal class Config
    {
        /// <summary>
        /// The {0} slot receives the endpoint path, for example authorizations/oss for
        /// AuthenticationsUrl.
        /// </summary>
        public static string IxraNexDomain = "https://gw.gateway.example/app/ixranex/v2/{0}";
        private static string authenticationsUrl;
        private static string audioRecognitionUrl;

        internal static string AuthenticationsUrl
        {
            get
            {
                // Each URL is built once and then kept, so later changes to IxraNexDomain do not
                // affect it.
                if (string.IsNullOrEmpty(authenticationsUrl))
                {
                    authenticationsUrl = string.Format(IxraNexDomain, "authorizations/oss");
                }
                return authenticationsUrl;
            }
        }
        public static string AudioRecognitionUrl
        {
            get
            {
                if (string.IsNullOrEmpty(audioRecognitionUrl))
                {
                    audioRecognitionUrl = string.Format(IxraNexDomain, "ai/audio/recognition/automatic/documents");
                }
                return audioRecognitionUrl;
            }
        }
    }
}
