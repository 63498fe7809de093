/*
 * Fetches the caller's audio-to-text quota with one GET on the equity endpoint. The quota is
 * returned only when the HTTP code and the body status are both 200. Cancellation is rethrown as
 * it is, and every other failure becomes a WebServerException tagged with the given function
 * label.
 */
using IxraNex.WebServer.Exceptions;
using IxraNex.WebServer.Helper;
using System.Threading.Tasks;

namespace IxraNex.WebServer
{
    public class AudioToTextEquityServer
    {
        public static string Url => GoConfig.EquityUrl;

        public static async Task<AudioToTextEquity> GetAudioToTextEquity(string function, string apiToken, string appLang = "")
        {
            string url = Url;
            // The default empty appLang sends the bare URL. A null appLang differs from "" and so
            // still adds the query, and it adds "app_lang=" with an empty value, because string
            // concatenation turns null into empty text.
            if (appLang != "")
            {
                // source=windows is added only together with app_lang, never on its own.
                url = $"{url}?app_lang=" + appLang + "&source=windows";
            }
            HttpResult result = await HttpHelper.HttpGetAsync(url, apiToken);
            if (result.Code == 200)
            {
                AudioToTextEquityResult getResult = JsonHelper.DeserializeObject<AudioToTextEquityResult>(result.JsonStr);
                if (getResult.status == 200)
                {
                    // Only the nested equity object is returned; status and message are dropped
                    // once checked.
                    return getResult.data.equity;
                }

                throw new WebServerException(function, $"data.status is not 200", url, HttpHelper.GetMethod,
                    result.Code, result.JsonStr, result.Exception);
            }
            if (result.Exception is TaskCanceledException)
            {
                throw result.Exception; // 抛出原始异常
            }
            throw new WebServerException(function, result.Error, url, HttpHelper.GetMethod, result.Code, result.JsonStr
                , result.Exception);
        }
    }
}
