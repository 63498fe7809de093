/*
 * Pairs a marker string e with a JSON payload d of any shape, alongside status and message.
 */
using Newtonsoft.Json.Linq;

namespace IxraNex.WebServer.Model
{ 
    /// <summary>
    /// 实时摘要结果
    /// </summary>
    public class SSEResult
    {
        /// <summary>
        /// 添加标识
        /// </summary>
        public string e { get; set; }

        public JToken d { get; set; }

        public int status { get; set; }

        public string message { get; set; }
    }
}
