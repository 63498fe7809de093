/*
 * Lists, deletes, batch-deletes and retitles records on the audio-recognition documents endpoint.
 * Each method builds its URL from Url, sends one request through HttpHelper with the caller's
 * token, and treats only HTTP 200 with a body status of 200 as success. Any other outcome becomes
 * a WebServerException carrying the function label, URL, method, HTTP code and raw body. A
 * TaskCanceledException from the transport is rethrown as it is, so callers can tell cancellation
 * apart from server errors. The instance keeps no state besides the label, so the methods can be
 * called in any order.
 */
using IxraNex.WebServer.Exceptions;
using IxraNex.WebServer.Helper;
using IxraNex.WebServer.Model;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;

namespace IxraNex.WebServer
{
    public class AllHistoryRequestProcess
    {
        /// <summary>
        /// Label set once in the constructor and passed into every exception this class throws, so
        /// a failure names the feature that made the call.
        /// </summary>
        private readonly string function;

        public AllHistoryRequestProcess(string function)
        {
            this.function = function;
        }

        /// <summary>
        /// Virtual so a subclass can target another endpoint; it is read on every call, so a later
        /// GoConfig domain switch applies to the next request.
        /// </summary>
        protected virtual string Url => GoConfig.AudioRecognitionUrl;

        /// <summary>
        /// 获取所有的数据
        /// </summary>
        /// <returns></returns>
        public async Task<AudioToTextResult.AudioToTextData> AllHistoryRequest(string apiToken, string search, int page)
        {
            // The search text goes into the query string escaped, and each page holds 20 rows
            // ordered by last update.
            var url = Url + "?" + $"page={page}&per_page=20&order_by=updated_at&search={WebUtility.UrlEncode(search)}";

            AudioToTextResult getResult = null;

            HttpResult result = await HttpHelper.HttpGetAsync(url, apiToken);

            // Only exactly 200 counts as success; any other code, including other 2xx codes, goes
            // to the error path below.
            if (result.Code == 200)
            {
                getResult = JsonHelper.DeserializeObject<AudioToTextResult>(result.JsonStr);

                // The null-conditional check means a deserialization that yields null ends in the
                // status exception, the same as a non-200 body status.
                if (getResult?.status == 200)
                {
                    
                    // Only the data part is returned, so the body's status and message are dropped
                    // once they have been checked.
                    return getResult.data;
                }

                throw new WebServerException(function, $"data.status is not 200", url, HttpHelper.GetMethod,
                    result.Code, result.JsonStr, result.Exception);
            }

            // Passed on unwrapped so callers can catch cancellation or a timeout on its own
            // instead of inside a WebServerException.
            if (result.Exception is TaskCanceledException)
            {
                throw result.Exception; // 抛出原始异常
            }
            throw new WebServerException(function, result.Error, url, HttpHelper.GetMethod, result.Code, result.JsonStr
                , result.Exception);
        }

        /// <summary>
        /// 删除历史数据
        /// </summary>
        /// <param name="apiToken"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task<bool> DeleteHistory(string apiToken, int id)
        {
            // The numeric id becomes a path segment, for example Url + "/42" for id 42.
            var url = Url + "/" + id;

            HttpResult result = await HttpHelper.HttpDeleteAsync(url, apiToken);

            if (result.Code == 200)
            {
                AudioToTextResult deleteResult = JsonHelper.DeserializeObject<AudioToTextResult>(result.JsonStr);

                // As in the listing call, a body that cannot be parsed ends in the status
                // exception rather than a null dereference.
                if (deleteResult?.status == 200)
                {
                    return true;
                }

                throw new WebServerException(function, $"data.status is not 200", url, HttpHelper.DeleteMethod,
                    result.Code, result.JsonStr, result.Exception);
            }

            if (result.Exception is TaskCanceledException)
            {
                throw result.Exception; // 抛出原始异常
            }

            throw new WebServerException(function, result.Error, url, HttpHelper.DeleteMethod, result.Code, result.JsonStr
                , result.Exception);
        }

        /// <summary>
        /// 语音转文字，获取全部数据
        /// </summary>
        /// <param name="taskIds">id列表</param>
        /// <param name="type">1</param>
        /// <param name="apiToken"></param>
        /// <returns></returns>
        public async Task<bool> DeleteSpeechToTextRecords(List<string> taskIds,int type,string apiToken)
        {

                // The id list and the type are sent together in one POST body, so all the ids go
                // in a single request.
                Records<List<string>, int> body = new Records<List<string>, int>(taskIds, type);

                string url = this.Url + "/batch/delete";
                HttpResult result = await HttpHelper.HttpPost(url, body, apiToken);

                // A 200 with an empty body skips this block and reaches the final throw, which
                // then carries ErrorCode "200".
                if (result.Code == 200 && !string.IsNullOrEmpty(result.JsonStr))
                {
                    CreateTaskModel msg = JsonHelper.DeserializeObject<CreateTaskModel>(result.JsonStr);
                    if (msg.status == 200)
                    {
                        return true;
                    }
                            // ErrorCode carries the server's body status here, and Body carries
                            // the request that was sent, for diagnosis.
                            throw new WebServerException(function, $"data.status is not 200", url, HttpHelper.PostMethod, result.Code, result.JsonStr
                        , result.Exception)
                    {
                        Body = result.RequestBody,
                        ErrorCode = msg.status.ToString()
                    };
            
                 }
                if (result.Exception is TaskCanceledException)
                {
                throw result.Exception; // 抛出原始异常
                }

                // This path covers transport failures and non-200 codes; ErrorCode holds the HTTP
                // code, not a body status.
                throw new WebServerException(function, $"data.status is not 200", url, HttpHelper.PostMethod, result.Code, result.JsonStr
                    , result.Exception)
                {
                    Body = result.RequestBody,
                    ErrorCode = result.Code.ToString()
                };
                
            }
        /// <summary>
        /// 修改标题
        /// </summary>
        /// <param name="taskid">id</param>
        /// <param name="title">标题</param>
        /// <param name="apiToken"></param>
        /// <returns></returns>
        public async Task<AudioToTextResult> GetUpdateData(string taskid, string title, string apiToken)
        {
            // The title is changed with a PUT to Url/taskid and a JSON body whose only key is
            // "title".
            var url = Url + $"/" + taskid;

            var body = new Dictionary<string, object>() { { "title", title } };

            HttpResult result = await HttpHelper.HttpPutAsync(url, body, apiToken);

            if (result.Code == 200)
            {
                AudioToTextResult getResult = JsonHelper.DeserializeObject<AudioToTextResult>(result.JsonStr);

                if (getResult?.status == 200)
                {
                    // Unlike the listing call, the whole result is returned, including status and
                    // message.
                    return getResult;
                }

                throw new WebServerException(function, $"data.status is not 200", url, HttpHelper.PutMethod,
                    result.Code, result.JsonStr, result.Exception);
            }

            if (result.Exception is TaskCanceledException)
            {
                throw result.Exception; // 抛出原始异常
            }

            throw new WebServerException(function, result.Error, url, HttpHelper.PutMethod, result.Code, result.JsonStr,
                result.Exception);


        }
    }
}
