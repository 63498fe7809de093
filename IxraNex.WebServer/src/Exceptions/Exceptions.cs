/*
 * Defines the exceptions for network, task-creation and web-request failures. WebServerException
 * copies each request detail into both a private field and the inherited Data dictionary, so a
 * logger that reads only Data still sees the function, URL, method, status code and response.
 */
using System;

namespace IxraNex.WebServer.Exceptions
{
    public class NetErrorException : Exception
    {
        public NetErrorException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    public class CreateTaskException : Exception
    {
        public CreateTaskException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    public class WebServerException : Exception
    {
        private string function;
        private string url;
        private string body;
        private string response;
        private string method;
        private int code;

        /// <summary>
        /// Body is only set when assigned afterwards, and Data then gets its key.
        /// </summary>
        public WebServerException(string function, string message, string url, string method, int code, string response, Exception innerException) : base(message, innerException)
        {
            this.Function = function;
            this.Url = url;
            this.Method = method;
            this.Code = code;
            this.Response = response;
            this.Data.Add("requestError", "1");
            this.Data.Add("exception", message);
        }

        /// <summary>
        /// Each setter calls Data.Add, which throws ArgumentException when the key already exists.
        /// Function, Url, Method and Code are already assigned once by the constructor, so
        /// assigning any of them again throws.
        /// </summary>
        public string Function { get => function; set { function = value; this.Data.Add("function", value); } }
        public string Url { get => url; set { url = value; this.Data.Add("url", value); } }
        public string Body { get => body; set { body = value; this.Data.Add("body", value); } }
        public string Response
        {
            get => response; set
            {
                response = value;
                // An empty or null response adds no key, so a later non-empty assignment can still
                // record it once.
                if (!string.IsNullOrEmpty(value))
                {
                    this.Data.Add("response", value);
                }
            }
        }
        public string Method { get => method; set { method = value; this.Data.Add("method", value); } }
        public int Code { get => code; set { code = value; this.Data.Add("code", value.ToString()); } }

        public string ErrorCode { get; set; }


    }
}
