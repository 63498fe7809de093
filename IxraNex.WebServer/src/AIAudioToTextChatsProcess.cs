/*
 * Posts a chat prompt for a task to the audio recognition service and reads the streamed reply one
 * JSON line at a time; it also fetches a page of chat history and deletes one chat message. The
 * constructor fills chatParams once, and each SendRequest overwrites its prompt and language
 * before posting. HTTP failures become WebServerException, except cancellations, which are
 * rethrown as they are.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using IxraNex.WebServer.Exceptions;
using IxraNex.WebServer.Helper;
using IxraNex.WebServer.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace IxraNex.WebServer
{
    /// <summary>
    /// 通过AI对会议内容进行分析摘要
    /// </summary>
    public class AIAudioToTextChatsProcess
    {

        private string apiToken;

        /// <summary>
        /// 方法名称，用于异常信息
        /// </summary>
        private readonly string function;
        /// <summary>
        /// Kept from the constructor and used only to build the DeleteChatHistory URL.
        /// </summary>
        private string taskid;

        public event Action<int> ProgressCallBack;

        private int chatProgress;

        /// <summary>
        /// The setter stores the value first, then raises ProgressCallBack with that same value.
        /// </summary>
        protected int ChatProgress
        {
            set
            {
                chatProgress = value;
                ProgressCallBack.Invoke(value);
            }

            get => chatProgress;

        }


        /// <summary>
        /// 当前接口的Url地址
        /// </summary>
        protected virtual string Url => GoConfig.AudioRecognitionUrl;

        /// <summary>
        /// 请求参数
        /// </summary>
        protected Dictionary<string, string> chatParams = new Dictionary<string, string>();


        public AIAudioToTextChatsProcess(string function, string taskid, string promptid, string outputlang, string token)
        {
            // task_id and prompt_id stay fixed for the life of the instance; prompt and
            // output_language start empty and are replaced through the indexer in SendRequest.
            chatParams.Add("task_id", taskid);
            chatParams.Add("prompt_id", promptid);
            chatParams.Add("prompt", "");
            chatParams.Add("output_language", "");
            apiToken = token;
            this.function = function;
            this.taskid = taskid;
        }

        /// <summary>
        /// Called once per text chunk as it arrives; the null-conditional call makes it optional.
        /// </summary>
        public Action<string> OnCharacterReceived;


        /// <summary>
        /// 发送Post请求
        /// </summary>
        public async Task<ChatAnswer> SendRequest(string prompt, string taskid, string outputLang)
        {
            chatParams["prompt"] = prompt;
            chatParams["output_language"] = outputLang;
            // The URL uses the taskid argument, while the body's task_id is the one given to the
            // constructor, so the two can differ.
            var url = Url + "/" + taskid + "/chats";

            try
            {
                var result = await HttpHelper.HttpPostStream(url, chatParams, apiToken);
                if (result.Code != 200)
                {
                    // A cancellation is rethrown directly so the caller sees the cancellation
                    // itself, not a wrapped server error.
                    if (result.Exception is TaskCanceledException)
                        throw result.Exception;
                    throw new WebServerException(function, result.Error, url, HttpHelper.PostMethod, result.Code, result.JsonStr, result.Exception) { Body = result.RequestBody };
                }
                using (StreamReader reader = new StreamReader(result.Stream))
                {
                    string line;
                    while ((line = await reader.ReadLineAsync()) != null)
                    {
                        // Each line is one event: "0" carries a text chunk, "2" is skipped, "1"
                        // carries the final ChatAnswer and ends reading, and any other value
                        // throws.
                        SSEResult sseData = JsonConvert.DeserializeObject<SSEResult>(line);
                        switch (sseData.e)
                        {
                            case "0": //文字分享消息
                                string answerChunk = sseData.d.ToObject<string>();
                                OnCharacterReceived?.Invoke(answerChunk);
                                continue;
                            case "2":
                                continue;
                            case "1": //结束消息
                                return sseData.d.ToObject<ChatAnswer>();
                            default:
                                throw new InvalidDataException("未知的消息类型");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure, including an unknown event type or a line that is not valid JSON,
                // is written to stderr and then rethrown unchanged.
                Console.Error.WriteLine(e.Message);

                throw;
            }
            // Reached only when the stream ends before a "1" event, so the caller gets null.
            return null;
        }

        public async Task<ConversationHistoryResult> ConversationHistoryRequest(string newTaskId,int page)
        {
            // For example, page 2 of task abc gives
            // Url/abc/chats?page=2&per_page=20&order_by=updated_at.
            var url = Url + "/" + newTaskId + "/chats?" + string.Format("page={0}&per_page=20&order_by=updated_at",page) ;
            ConversationHistoryResult results = null;

            var result = await HttpHelper.HttpGetAsync(url, apiToken);
            if (result.Code == 200)
            {

                results = JsonHelper.DeserializeObject<ConversationHistoryResult>(result.JsonStr);
                // An HTTP 200 whose body status is not 200 still counts as a failure and throws.
                if (results.status == 200)
                {
                    return results;
                }
                else
                    throw new WebServerException(function, "data.status is not 200", url, HttpHelper.GetMethod, result.Code, result.JsonStr, result.Exception);

            }
            else
            {
                if (result.Exception is TaskCanceledException)
                    throw result.Exception;
                throw new WebServerException(function, result.Error, url, HttpHelper.GetMethod, result.Code, result.JsonStr, result.Exception);
            }
        }

        /// <summary>
        /// 删除会议摘要记录。
        /// </summary>
        public async Task<bool> DeleteChatHistory(string apiToken,string messageId)
        {
            // The message id is appended after the stored taskid, and the apiToken argument is
            // used here instead of the field.
            var url = Url + "/" + taskid + "/chats/"+messageId;
            HttpResult result = await HttpHelper.HttpDeleteAsync(url, apiToken);
            if (result.Code == 200)
            {
                var jsonObject = JsonHelper.DeserializeObject<AudioToTextResult>(result.JsonStr);
                if (jsonObject.status == 200)
                    return true;
                else
                    throw new WebServerException(function, "data.status is not 200", url, HttpHelper.DeleteMethod, result.Code, result.JsonStr, result.Exception);

            }
            else
            {
                if (result.Exception is TaskCanceledException)
                    throw result.Exception;
                throw new WebServerException(function, result.Error, url, HttpHelper.DeleteMethod, result.Code, result.JsonStr, result.Exception);
            }
        }
    }
}
