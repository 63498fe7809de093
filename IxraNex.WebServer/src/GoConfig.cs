using System;

namespace IxraNex.WebServer
{
    public class GoConfig
    {
        /// <summary>
        /// This stays null until ChangedDomain runs, and formatting a URL before then throws.
        /// </summary>
        public static string IxraNexDomain;
        public static string cnDomain = "https://aw.gateway.example/app/ixranex/v2/{0}";
        public static string overseaDomain = "https://gw.gateway.example/app/ixranex/v2/{0}";

        private static string authenticationsUrl;
        private static string audioRecognitionUrl;
        private static string textToSpeechOpenUrl;
        private static string textToSpeechAuthUrl;
        private static string equityUrl;
        private static string chatVideoUrl;
        private static string messageUrl;

        public static void ChangedDomain(bool isCn, bool isTest)
        {
            // The URLs already built in the fields below are cleared with the domain switch, so the
            // next read of each endpoint builds it again on the new domain.
            IxraNexDomain = isCn ? cnDomain: overseaDomain;
            authenticationsUrl = audioRecognitionUrl = textToSpeechOpenUrl = textToSpeechAuthUrl = null;
            equityUrl = chatVideoUrl = messageUrl = null;
            if (isTest)
            {
                IxraNexDomain = IxraNexDomain.Replace("//", "//dev");
            }
        }
        internal static string AuthenticationsUrl
        {
            get
            {
                // The URL is built on first read from whatever domain is current at that moment,
                // and kept until the next ChangedDomain. The lazy caching is not thread-synchronized,
                // but concurrent first reads build the same value.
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
        /// <summary>
        /// 无需权限 open
        /// </summary>
        public static string TextToSpeechOpenUrl
        {
            get
            {
                if (string.IsNullOrEmpty(textToSpeechOpenUrl))
                {
                    textToSpeechOpenUrl = string.Format(IxraNexDomain, "open/ai/audio/speech");
                }
                return textToSpeechOpenUrl;
            }
        }
        /// <summary>
        /// 需要权限
        /// </summary>
        public static string TextToSpeechAuthUrl
        {
            get
            {
                if (string.IsNullOrEmpty(textToSpeechAuthUrl))
                {
                    textToSpeechAuthUrl = string.Format(IxraNexDomain, "ai/audio/speech");
                }
                return textToSpeechAuthUrl;
            }
        }
        /// <summary>
        /// 获取音频转文字额度
        /// </summary>
        public static string EquityUrl
        {
            get
            {
                if (string.IsNullOrEmpty(equityUrl))
                {
                    equityUrl = string.Format(IxraNexDomain, "ai/audio/recognition/automatic/equity");
                }
                return equityUrl;
            }
        }
        /// <summary>
        /// 获取对话视频信息
        /// </summary>
        public static string ChatVideoUrl
        {
            get
            {
                if (string.IsNullOrEmpty(chatVideoUrl))
                {
                    chatVideoUrl = string.Format(IxraNexDomain, "ai/av/chat-video/conversations");
                }
                return chatVideoUrl;
            }
        }
        /// <summary>
        /// 获取对话视频详情
        /// </summary>
        public static string MessageUrl
        {
            get
            {
                if(string.IsNullOrEmpty(messageUrl))
                {
                    messageUrl = string.Format(IxraNexDomain, "ai/av/chat-video/messages");
                }
                return messageUrl;
            }
        }

    }
}
