/*
 * Sends JSON requests through one shared HttpClient that decompresses gzip responses, and packs
 * the outcome into an HttpResult instead of throwing. The public verb methods serialize their data
 * to JSON and pass it to Request. For a host listed in domains, Request tries each mirror host in
 * turn and moves on only after an HttpRequestException; InnerRequest attaches the per-request
 * bearer token and sends. SetDefualtUserAgent changes the shared client's default headers, so it
 * affects every request sent after it. HttpPostStream and Download bypass Request and hand back
 * the body as a stream.
 */
using IxraNex.WebServer.Exceptions;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace IxraNex.WebServer.Helper
{
    /** * HTTP工具 */
    public static class HttpHelper
    {
        /// <summary>
        /// 使用单例
        /// </summary>
        static HttpClient httpClient;

        public static string PostMethod = "POST";
        public static string GetMethod = "GET";
        public static string DeleteMethod = "DELETE";
        public static string PutMethod = "PUT";

        /// <summary>
        /// 域名及其备用域名
        /// </summary>
        static Dictionary<string, string[]> domains;

        static HttpHelper()
        {
            // Keys are lower-case hosts, compared with the lower-cased Uri.Host in Request. Each
            // list begins with the key itself, so the primary host is tried before its mirrors.
            domains = new Dictionary<string, string[]>
            {
                { "aw.primary.example", new[] { "aw.primary.example", "aw.mirror-one.example", "aw.mirror-two.example" } },
                { "gw.primary.example", new[] { "gw.primary.example", "gw.mirror-one.example", "gw.mirror-two.example" } },
                { "w.primary.example", new[] { "w.primary.example", "w.mirror-one.example", "w.mirror-two.example" } },
                { "awpp.primary.example", new[] { "awpp.primary.example", "awpp.mirror-one.example", "awpp.mirror-two.example" } },
                { "awpy.primary.example", new[] { "awpy.primary.example", "awpy.mirror-one.example", "awpy.mirror-two.example" } },
                { "awin.primary.example", new[] { "awin.primary.example", "awin.mirror-one.example", "awin.mirror-two.example" } },
                { "awvp.primary.example", new[] { "awvp.primary.example", "awvp.mirror-one.example", "awvp.mirror-two.example" } },
                { "download.primary.example", new[] { "download.primary.example", "download.mirror-one.example", "download.mirror-two.example" } },
            };
            // One client is created here and reused by every call, which keeps connections pooled.
            // GZip is the only decompression enabled, so bodies in other encodings come back as
            // received.
            var handler = new HttpClientHandler()
            {
                AutomaticDecompression = DecompressionMethods.GZip,
            };
            httpClient = new HttpClient(handler);
        }

        /// <summary>
        /// 设置默认ua
        /// </summary>
        /// <param name="productName"></param>
        /// <param name="productVersion"></param>
        public static void SetDefualtUserAgent(string productName, string productVersion)
        {
            // Any failure is swallowed, such as a null productName throwing at Replace, and
            // headers added before the failure stay on the client.
            try
            {
                var osVersion = Environment.OSVersion.Version;
                // On Windows 10, Major is 10 and Minor is 0, so the agent reads "Windows NT 10.0".
                var version = osVersion.Major.ToString() + "." + osVersion.Minor.ToString();
                var clrVersion = System.Environment.Version.ToString();
                productName = productName.Replace(" ", "");
                var referer = "http://win.native";
                string userAgent = $"Mozilla/5.0 (Windows NT {version}; {productName}:{productVersion}) HttpClient/{clrVersion}";
                // These go on the shared client's default headers, so every later request from any
                // caller carries them.
                httpClient.DefaultRequestHeaders.Add("User-Agent", userAgent);
                httpClient.DefaultRequestHeaders.Add("Referer", referer);
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// 发送http请求 一般post请求需要token
        /// </summary>
        /// <param name="url"></param>
        /// <param name="data"></param>
        /// <param name="token"></param>
        /// <param name="cancellationToken"></param>
        public static async Task<HttpResult> HttpPost(string url, object data, string token,
            CancellationToken cancellationToken = default)
        {
            // A null data object serializes to the text null, which is still sent as a JSON body.
            return await Request(HttpMethod.Post, url, token, JsonConvert.SerializeObject(data), cancellationToken);
        }

        /// <summary>
        /// 发送http get请求 一般get请求不带token
        /// </summary>
        /// <param name="url"></param>
        /// <param name="token"></param>
        /// <param name="cancellationToken"></param>
        public static async Task<HttpResult> HttpGetAsync(string url, string token,
            CancellationToken cancellationToken = default)
        {
            return await Request(HttpMethod.Get, url, token, null, cancellationToken);
        }

        /// <summary>
        /// 发送http get请求 一般get请求不带token
        /// </summary>
        /// <param name="url"></param>
        /// <param name="data"></param>
        /// <param name="cancellationToken"></param>
        public static async Task<HttpResult> HttpGetAsync(string url, object data, string token,
            CancellationToken cancellationToken = default)
        {
            // Unlike the other GET overload, this one sends the serialized data as a request body
            // on the GET.
            return await Request(HttpMethod.Get, url, token, JsonConvert.SerializeObject(data), cancellationToken);
        }

        /// <summary>
        /// http delete请求 一般delete请求不带data token
        /// </summary>
        /// <param name="url"></param>
        /// <param name="token"></param>
        /// <param name="cancellationToken"></param>
        public static async Task<HttpResult> HttpDeleteAsync(string url, string token,
            CancellationToken cancellationToken = default)
        {
            return await Request(HttpMethod.Delete, url, token, null, cancellationToken);
        }

        /// <summary>
        /// http delete请求 一般delete请求不带data token
        /// </summary>
        /// <param name="url"></param>
        /// <param name="data"></param>
        /// <param name="token"></param>
        /// <param name="cancellationToken"></param>
        public static async Task<HttpResult> HttpDeleteAsync(string url, object data, string token,
            CancellationToken cancellationToken = default)
        {
            return await Request(HttpMethod.Delete, url, token, JsonConvert.SerializeObject(data), cancellationToken);
        }

        /// <summary>
        /// http put请求 一般put请求携带data 需要token
        /// </summary>
        /// <param name="url"></param>
        /// <param name="data"></param>
        /// <param name="token"></param>
        /// <param name="cancellationToken"></param>
        public static async Task<HttpResult> HttpPutAsync(string url, object data, string token,
            CancellationToken cancellationToken = default)
        {
            return await Request(HttpMethod.Put, url, token, JsonConvert.SerializeObject(data), cancellationToken);
        }


        static async Task<HttpResult> Request(HttpMethod method, string url, string token, string content = null,
            CancellationToken cancellationToken = default)
        {
            // Starts as the no-response result, which the branches below overwrite.
            var httpResult = new HttpResult() { Code = -1, JsonStr = "" };
            // new Uri throws for a null, relative or malformed url. That exception leaves this
            // method, unlike send failures, which are caught in InnerRequest.
            var host = new Uri(url).Host.ToLower();
            if (domains.ContainsKey(host))
            {
                var urlHosts = domains[host];
                foreach (var urlHost in urlHosts)
                {
                    // A fresh HttpRequestMessage is built for each attempt because HttpClient
                    // refuses to send the same message twice.
                    var httpRequest = new HttpRequestMessage(method, url.Replace(host, urlHost));
                    if (content != null)
                    {
                        httpRequest.Content = new StringContent(content, Encoding.UTF8, "application/json");

                    }

                    httpResult = await InnerRequest(httpRequest, token, cancellationToken);

                    // Any received response ends the loop, even a 500. So do cancellation and
                    // timeout, because they raise TaskCanceledException rather than
                    // HttpRequestException; only connection-level failures move on to the next
                    // mirror.
                    if (!(httpResult.Exception is HttpRequestException))
                    {
                        break;
                    }
                }
            }
            else
            {
                var httpRequest = new HttpRequestMessage(method, url);
                if (content != null)
                {
                    httpRequest.Content = new StringContent(content, Encoding.UTF8, "application/json");

                }
                httpResult = await InnerRequest(httpRequest, token, cancellationToken);

            }
            // The sent body is kept only on failed results, for error reporting. A request sent
            // without content leaves it null.
            if (httpResult.Code != 200)
            {
                httpResult.RequestBody = content;
            }
            return httpResult;
        }

        /// <summary>
        /// Sends one prepared request and turns the outcome into an HttpResult; it never throws.
        /// The token goes on this request alone, so concurrent calls never send each other's; an
        /// empty or null token sends none.
        /// </summary>
        static async Task<HttpResult> InnerRequest(HttpRequestMessage httpRequest, string token, CancellationToken cancellationToken = default)
        {
            if (!string.IsNullOrEmpty(token))
            {
                httpRequest.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            }
            var httpResult = new HttpResult() { Code = -1, JsonStr = "" };
            try
            {
                var response = await httpClient.SendAsync(httpRequest, cancellationToken);
                // The body is read whatever the status, so a non-200 result still carries the
                // server's error text in JsonStr.
                httpResult.JsonStr = await response.Content.ReadAsStringAsync();
                // The enum converts to its numeric status, for example HttpStatusCode.NotFound to
                // 404.
                httpResult.Code = Convert.ToInt32(response.StatusCode);
                if (httpResult.Code != 200)
                {
                    httpResult.Error = response.ReasonPhrase;
                }
            }
            catch (Exception ex)
            {
                // On an exception, Code stays -1 and JsonStr stays empty. Request checks the
                // exception's type to decide whether to try a mirror.
                httpResult.Exception = ex;
                httpResult.Error = ex.Message;
            }
            return httpResult;
        }

          
        /// <summary>
        /// Post 请求获取流
        /// </summary>
        /// <param name="url"></param>
        /// <param name="data"></param>
        /// <param name="token"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public static async Task<HttpResult> HttpPostStream(string url, object data, string token,
            CancellationToken cancellationToken = default)
        {
            // Unlike the other senders this sends the header even for an empty token, and it
            // skips the mirror fallback in Request.
            var content = new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json");
            var httpRequest = new HttpRequestMessage(HttpMethod.Post, url) { Content = content };
            httpRequest.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            httpRequest.Headers.Add("Accept", "text/event-stream");
            var httpResult = new HttpResult() { Code = -1, JsonStr = "" };
            try
            {
                // ResponseHeadersRead returns as soon as the headers arrive, so the body can be
                // read while the server is still sending events. The caller owns the returned
                // Stream.
                var response = await httpClient.SendAsync(httpRequest, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
                // Code is set before the stream is opened, so a failure while opening it still
                // leaves the real status in the result.
                httpResult.Code = Convert.ToInt32(response.StatusCode);
                // JsonStr stays empty here. The body, including an error body on a non-200 status,
                // can be read only through Stream.
                httpResult.Stream = await response.Content.ReadAsStreamAsync();
                if (httpResult.Code != 200)
                {
                    httpResult.Error = response.ReasonPhrase;
                }
            }
            catch (Exception ex)
            {
                httpResult.Exception = ex;
                httpResult.Error = ex.Message;
            }
            return httpResult;
        }


        /// <summary>
        /// Returns null on any failure, including a non-success status, which GetStreamAsync
        /// reports by throwing. The caller gets no reason and has to check for null.
        /// </summary>
        public static async Task<Stream> Download(string url)
        {
            try
            {
                return await httpClient.GetStreamAsync(url);
            }
            catch
            {
                return null;
            }
        }

    }

    /// <summary>
    /// Code holds the HTTP status, or -1 when no response arrived. Error carries the reason phrase
    /// or exception message, JsonStr holds the text body, and Stream is set only by HttpPostStream.
    /// </summary>
    public class HttpResult
    {
        public int Code { get; set; }

        public string JsonStr { get; set; }

        public string Error { get; set; }

        public Exception Exception { get; set; }

        public Stream Stream { get; set; }

        public string RequestBody { get; set; }
    }
}
