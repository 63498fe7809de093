/*
 * Chat-video client: it lists conversations, creates one and polls it until processing ends,
 * streams an answer for a prompt, and reads, retitles and deletes conversations and messages. Each
 * instance keeps its token and a function label, and every request reads the current token.
 * Progress goes out through ProgressCallBack each time Progress is set, and streamed text chunks
 * go to OnCharacterReceived. InitArea has to run first, because the GoConfig URL properties format
 * their paths into the domain it sets. Errors follow one pattern: cancellation is rethrown
 * unwrapped, and other failures become WebServerException.
 */
using Newtonsoft.Json;
using IxraNex.WebServer.Exceptions;
using IxraNex.WebServer.Helper;
using IxraNex.WebServer.Model;
using IxraNex.WebServer.Model.ChatVideo;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace IxraNex.WebServer
{
    public class ChatVideoProcess
    {
        /// <summary>
        /// Replaced by RefreshToken. The polling loop reads it on every iteration, so a refresh
        /// during polling is used by the next poll.
        /// </summary>
        private string apiToken;
        int progress = 0;
        readonly string function;
        public event Action<int> ProgressCallBack;
        /// <summary>
        /// A plain delegate field, not an event, so assigning it replaces any earlier handler
        /// instead of adding one.
        /// </summary>
        public Action<string> OnCharacterReceived;

        /// <summary>
        /// The setter raises ProgressCallBack on every assignment, even when the value does not
        /// change.
        /// </summary>
        protected int Progress
        {
            get => progress;
            set
            {
                progress = value;
                ProgressCallBack?.Invoke(value);
            }
        }
        protected Dictionary<string, string> chatVideoParams = new Dictionary<string, string>();
        /// <summary>
        /// Switches the domain of all following requests; GoConfig builds each URL again after it.
        /// </summary>
        public static void InitArea(bool isCn, bool isTest = false)
        {
            // Static and global: the switch affects every instance and every other class that
            // builds URLs from GoConfig.
            GoConfig.ChangedDomain(isCn, isTest);
        }

        /// <summary>
        /// Virtual so subclasses can redirect requests; read on every use, so a domain switch
        /// applies to later requests.
        /// </summary>
        protected virtual string ChatVideoUrl => GoConfig.ChatVideoUrl;
        protected virtual string MessageUrl => GoConfig.MessageUrl;

        public ChatVideoProcess(string function,string apiToken)
        {
            this.function = function;
            this.apiToken = apiToken;
        }
        public void RefreshToken(string newToken)
        {
            this.apiToken = newToken;
        }
        public async Task<List<ChatVideoItem>> GetAllDatas()
        {
            // Stays null when a 200 response yields no data; in that case the method logs and
            // returns null instead of throwing, so callers must handle a null list.
            List<ChatVideoItem> list = null;
            HttpResult result = await HttpHelper.HttpGetAsync(ChatVideoUrl, apiToken);
            if (result.Code == 200)
            {
                AllConvertedResult convertedResult = JsonHelper.DeserializeObject<AllConvertedResult>(result.JsonStr);
                if (convertedResult?.data == null)
                {
                    Console.WriteLine("Failed to deserialize JSON or data is null.");
                }
                list = convertedResult?.data?.items;
            }
            else
            {
                if (result.Exception is TaskCanceledException)
                {
                    throw result.Exception; // 抛出原始异常
                }
                throw new WebServerException(function, result.Error, ChatVideoUrl, HttpHelper.GetMethod,
                    result.Code, result.JsonStr, result.Exception);
            }
            return list;
        }

        /// <summary>
        /// The progress sequence is 10 before the create call and 30 after it, then the polling
        /// maps progress into 50 to 100, and the final value is 100.
        /// </summary>
        public async Task<GetConversationData> ProcessConversationTask(string uniqid, string title)
        {
            var conversationParams = new Dictionary<string, object>
            {
                { "title",title },
                { "uniqid", uniqid },
                { "conversation_id", ""},
                { "language", "" }
            };
            UpdateProgress(10);
            var conversation = await PostConversationData(conversationParams);
            UpdateProgress(30);
            // The id the server assigned in the create response is used for polling; the uniqid
            // sent in the request is not used.
            var result = await GetConversationDataTask(conversation.conversation_id);
            UpdateProgress(100);
            
            return result;
        }

        private async Task<ConversationData> PostConversationData(Dictionary<string, object> conversationParams)
        {
            var result = await HttpHelper.HttpPost(ChatVideoUrl, conversationParams, apiToken);
            if (result.Code != 200)
            {
                if (result.Exception is TaskCanceledException)
                {
                    throw result.Exception; // 抛出原始异常
                }
                    throw new WebServerException(function, result.Error, ChatVideoUrl, HttpHelper.PostMethod,
                    result.Code, result.JsonStr, result.Exception)
                { Body = result.RequestBody };
            }

            var createResult = JsonHelper.DeserializeObject<CreateChatVideoResult>(result.JsonStr);
            // The server's status is reported in place of the HTTP code; a body that cannot be
            // parsed leaves createResult null and reports the HTTP code.
            if (createResult?.data == null)
            {
                throw new WebServerException(function, result.Error, ChatVideoUrl,
                    HttpHelper.PostMethod, createResult?.status ?? result.Code, result.JsonStr, result.Exception);
            }

            return createResult.data;
        }
        public async Task<GetConversationData> GetConversationDataTask( string taskId)
        {
            var queryUrl = $"{ChatVideoUrl}/{taskId}";
            // Sets 30 so that callers who start polling directly, without ProcessConversationTask,
            // also begin there.
            UpdateProgress(30);

            GetConversationData getConversationData = null;
            do
            {
                HttpResult result = await HttpHelper.HttpGetAsync(queryUrl, apiToken);
                if (result.Code != 200)
                {
                    if (result.Exception is TaskCanceledException)
                    {
                        throw result.Exception; // 抛出原始异常
                    }
                    throw new WebServerException(function, result.Error, queryUrl, HttpHelper.GetMethod,
                        result.Code, result.JsonStr, result.Exception);
                }
               
               getConversationData = JsonHelper.DeserializeObject<GetConversationDataResult>(result.JsonStr)?.data;
                if (getConversationData != null)
                {
                    // Server progress 0..100 maps onto 50..100, so the bar jumps from 30 to at
                    // least 50 on the first poll. For example, 40 gives 20 + 50 = 70. For 45,
                    // Convert.ToInt32 rounds 22.5 to the even 22, which gives 72.
                    UpdateProgress(Convert.ToInt32(getConversationData.progress / 100.0 * 50.0) + 50);
                    Console.WriteLine($"当前状态：{getConversationData.state}，进度：{getConversationData.progress}%");
                }
                // A negative state ends polling with the data returned rather than an exception,
                // so the caller must inspect state to detect failure.
                if (getConversationData?.state < 0)
                {
                    return getConversationData;
                }
                // Any state other than 1 waits 500 ms before the next poll. The loop has no
                // iteration cap and ends only on state 1, a negative state, or an exception.
                if (getConversationData?.state != 1)
                {
                    await Task.Delay(500);
                }
                // This check comes after the delay, so a response with no data costs one 500 ms
                // wait before it throws.
                if (getConversationData == null)
                {
                    throw new WebServerException(function, result.Error, queryUrl, HttpHelper.GetMethod,
                        result.Code, result.JsonStr, result.Exception);
                }
            } while (getConversationData?.state != 1);

            return getConversationData;
        }

        private void UpdateProgress(int newValue)
        {
            Progress = newValue;
        }

        /// <summary>
        /// response_quality and response_type are fixed values. With isRetry true, the first
        /// argument is sent as message_id instead of conversation_id.
        /// </summary>
        public async Task<Message> SendRequest(string conversation_id, string output_language, string prompt, int prompt_id,bool isRetry = false)
        {
            var body = new Dictionary<string, object>

            {
                {"output_language", output_language},
                {"prompt",prompt },
                {"prompt_id",prompt_id },
                {"response_quality",0 },
                {"response_type",3 },
            };
            if (isRetry)
            {
                body["message_id"] = conversation_id;
            }
            else
            {
                body["conversation_id"] = conversation_id;
            }
            // 发送HTTP请求
            string url = MessageUrl;
            try
            {
                HttpResult result = await HttpHelper.HttpPostStream(url, body, apiToken);
                if (result.Code != 200)
                {
                    if (result.Exception is TaskCanceledException)
                    {
                        throw result.Exception; // 抛出原始异常
                    }
                    throw new WebServerException(function, result.Error, url, HttpHelper.PostMethod,
                        result.Code, result.JsonStr, result.Exception)
                    { Body = result.RequestBody };
                }
                // Each line of the stream is parsed as one JSON object. Type "0" carries a text
                // chunk for OnCharacterReceived, "1" carries the final Message and ends the call,
                // "2" is skipped, and any other type aborts with InvalidDataException.
                using (var reader = new StreamReader(result.Stream))
                {
                    string line;
                    while ((line = await reader.ReadLineAsync()) != null)
                    {
                        SSEResult sseData = JsonConvert.DeserializeObject<SSEResult >(line);
                        switch (sseData.e)
                        {
                            case "0":
                                {
                                    string answerChunk = sseData.d.ToObject<string>();
                                    OnCharacterReceived?.Invoke(answerChunk);

                                }
                                break;
                            case "1":
                                return sseData.d.ToObject<Message>();
                            case "2":
                                break;
                            default:
                                throw new InvalidDataException("未知的消息类型");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Every exception, including cancellation and the WebServerException above, is
                // logged to standard error and rethrown with its stack kept.
                Console.Error.WriteLine(ex.Message);
                throw;
            }
            // Reached only when the stream ends without a type "1" line, so callers get null
            // instead of a message.
            return null;
           
        }

        public async Task<DialogueResult> GetChatHistoryReuest(string conversation_id)
        {
            // Conversation history comes from the messages endpoint, keyed by conversation id as a
            // path segment; the whole DialogueResult is returned.
            string url = MessageUrl+"/"+ conversation_id;
            HttpResult result = await HttpHelper.HttpGetAsync(url, apiToken);
            if (result.Code == 200)
            {
                DialogueResult getResult = JsonHelper.DeserializeObject<DialogueResult>(result.JsonStr);
                if (getResult.status == 200)
                {
                    return getResult;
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
        public async Task<bool> DeleteMessage(string messageId)
        {

            // A single message is deleted by its id on the messages endpoint, unlike DeleteItem,
            // which works on the conversations endpoint.
            string url = MessageUrl+ "/"+  messageId;

            HttpResult result = await HttpHelper.HttpDeleteAsync(url, apiToken);

            if (result.Code == 200)
            {
                DialogueResult deleteResult = JsonHelper.DeserializeObject<DialogueResult>(result.JsonStr);

                if (deleteResult.status == 200)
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

            throw new WebServerException(function, result.Error, url, HttpHelper.DeleteMethod, result.Code, result.JsonStr,
                result.Exception);

        }

        public async Task<bool> UpdateTitle(string conversationId, string titleName)
        {
            // The rename is a PUT to the conversation's URL. Only the status of the reply is
            // checked, and its content is otherwise ignored.
            string url =  ChatVideoUrl + "/" + conversationId;

            var body = new Dictionary<string, object>() { { "title", titleName } };
            HttpResult result = await HttpHelper.HttpPutAsync(url, body, apiToken);
            if (result.Code == 200)
            {
                AllConvertedResult updateResult = JsonHelper.DeserializeObject<AllConvertedResult>(result.JsonStr);

                if (updateResult.status == 200)
                {
                    return true;
                }

                throw new WebServerException(function, $"data.Status is not 200", url, HttpHelper.PutMethod,
                    result.Code, result.JsonStr, result.Exception)
                { Body = result.RequestBody };
            }
            if (result.Exception is TaskCanceledException)
            {
                throw result.Exception; // 抛出原始异常
            }

            throw new WebServerException(function, result.Error, url, HttpHelper.PutMethod, result.Code, result.JsonStr,
                result.Exception)
            { Body = result.RequestBody };
        }

        /// <summary>
        /// The DELETE carries a JSON body with the type, which defaults to 1, using the HttpHelper
        /// overload that accepts a body.
        /// </summary>
        public async Task<bool> DeleteItem(string id, int type = 1)
        {
            string url = ChatVideoUrl + "/"+ id;

            var body = new Dictionary<string, object>() { { "type", type } };

            HttpResult result = await HttpHelper.HttpDeleteAsync(url, body, apiToken);

            if (result.Code == 200)
            {
                AllConvertedResult deleteResult = JsonHelper.DeserializeObject<AllConvertedResult>(result.JsonStr);

                if (deleteResult.status == 200)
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

            throw new WebServerException(function, result.Error, url, HttpHelper.DeleteMethod, result.Code, result.JsonStr,
                result.Exception);
        }

    }



}
