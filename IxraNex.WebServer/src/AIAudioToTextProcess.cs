/*
 * Runs a remote transcription job and the follow-up features on the same task over HTTP, with
 * every address built from the virtual Url. AiAudioToText writes the file id into the parameters
 * built by the constructor, posts them to create a task, then polls the task until its state is 1
 * or negative, and returns the first item. The Progress property reports 1 at the start, 33 once
 * the task exists and 33–66 while transcription runs, and AiTextSummary maps its progress into
 * 66–100. The remaining methods take a task id and fetch conversation data, a summary, a streamed
 * answer, translations or suggested questions, or PUT edited text back. Failures are raised as
 * WebServerException carrying the function tag, URL, method, status and body, while several paths
 * rethrow a stored TaskCanceledException as it is.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using IxraNex.WebServer.Exceptions;
using IxraNex.WebServer.Helper;
using IxraNex.WebServer.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using static IxraNex.WebServer.Model.AudioToTextInquireResult;

namespace IxraNex.WebServer
{
    /// <summary>
    /// Each instance holds one token, one function tag and one parameter set; every AiAudioToText
    /// call overwrites uniqid in aiParams and the taskId field, so earlier values are replaced.
    /// </summary>
    public class AIAudioToTextProcess
    {
        /// <summary>
        /// AiTextSummaryQAQ invokes this with each text chunk of a streamed answer; because it is a
        /// field rather than an event, assigning it replaces any earlier handler, and leaving it
        /// null drops the chunks.
        /// </summary>
        public Action<string> OnSummaryCharacterReceived;
        /// <summary>
        /// apiToken
        /// </summary>
        private string apiToken;

        /// <summary>
        /// 定义function
        /// </summary>
        private readonly string function;

        /// <summary>
        /// 标题
        /// </summary>
        private string title;

        /// <summary>
        /// ai-请求参数
        /// </summary>
        protected Dictionary<string, string> aiParams = new Dictionary<string, string>();

        protected string uniqId;

        /// <summary>
        /// 任务ID
        /// </summary>
        private string taskId;

        /// <summary>
        /// 进度（1-100）
        /// </summary>
        private int progress = 0;

        /// <summary>
        /// 进度改变时触发
        /// </summary>
        public event Action<int> ProgressCallBack;

        /// <summary>
        /// 进度（1-100）
        /// </summary>
        protected int Progress
        {
            get { return progress; }
            // Every assignment raises ProgressCallBack synchronously, even when the value is
            // unchanged; GetTranslationResult and GetQuestionResult write the progress field
            // directly and so raise nothing.
            set
            {
                progress = value;
                if (ProgressCallBack != null)
                {
                    ProgressCallBack(value);
                }
            }
        }
        /// <summary>
        /// 初始化区域
        /// </summary>
        public static void InitArea(bool isCn, bool isTest = false)
        {
            GoConfig.ChangedDomain(isCn, isTest);
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="function">调用处标记</param>
        /// <param name="title">标题</param>
        /// <param name="apiToken">API标记</param>
        /// <param name="language">识别语言</param>
        /// <param name="truncation">是否按说话人分隔段落</param>
        public AIAudioToTextProcess(string function, string title, string apiToken, string language = "", int truncation = 0, string appLang = "")
        {
            // These pairs become the body of the create request in CreateAudioToTextTask; uniqid
            // starts empty and only gets its value in AiAudioToText.
            aiParams.Add("return_type", "0");
            aiParams.Add("type", "4");
            aiParams.Add("content_type", "1");
            aiParams.Add("uniqid", "");
            aiParams.Add("title", title);
            aiParams.Add("language", language);
            aiParams.Add("app_lang", appLang);
            aiParams.Add("source", "windows");
            // A truncation of 0 or below leaves truncation_at out of the request altogether, while
            // 50 sends "50".
            if (truncation > 0)
            {
                aiParams.Add("truncation_at", truncation.ToString());
            }
            // The tag is passed as the first argument of every WebServerException this class
            // throws.
            this.function = function;
            this.title = title;
            this.apiToken = apiToken;
        }

        /// <summary>
        /// AI音频转文本
        /// </summary>
        /// <param name="uniqId">文件唯一标识</param>
        /// <param name="time">音频时长</param>
        /// <returns>转写结果</returns>
        public async Task<AudioToTextResult.AudioToTextItem> AiAudioToText(string uniqId, double time)
        {
            // Progress is set to 1 before any request, so listeners see the job as begun even if
            // creating the task then fails.
            this.Progress = 1;

            // The indexer replaces the empty placeholder added in the constructor; Add would throw
            // here because the key already exists.
            aiParams["uniqid"] = uniqId;
            //创建任务
            taskId = await CreateAudioToTextTask();
            //获取任务结果
            var result = await GetTaskResult(taskId, time);
            // Only the first item of the final poll's result is returned.
            return result.data.items[0];
        }

        /// <summary>
        /// 创建任务
        /// </summary>
        /// <returns>任务ID</returns>
        private async Task<string> CreateAudioToTextTask()
        {
            string url = Url;
            HttpResult rst = await HttpHelper.HttpPost(url, aiParams, apiToken);
            // Success needs HTTP 200, a non-empty body and status 200 inside the JSON; only then
            // is Progress raised to 33 and the task id returned.
            if (rst.Code == 200 && !string.IsNullOrEmpty(rst.JsonStr))
            {
                CreateTaskModel model = JsonHelper.DeserializeObject<CreateTaskModel>(rst.JsonStr);
                if (model.status == 200)
                {
                    this.Progress = 33;
                    return model.data.task_id;
                }
                else
                {
                    // Here the HTTP call succeeded but the service reported a failure, so
                    // ErrorCode carries the JSON status rather than the HTTP code.
                    throw new WebServerException(function, "data.status is not 200", url, HttpHelper.PostMethod, rst.Code, rst.JsonStr, rst.Exception)
                    {
                        Body = rst.RequestBody,
                        ErrorCode = model.status.ToString()
                    };
                }
            }
            else
            {
                // A cancelled request is rethrown as the stored exception itself, so callers can
                // catch TaskCanceledException instead of a wrapped WebServerException; any other
                // failure is wrapped with the HTTP code as ErrorCode.
                if (rst.Exception is TaskCanceledException)
                {
                    throw rst.Exception;
                }
                throw new WebServerException(function, "data.status is not 200", url, HttpHelper.PostMethod, rst.Code, rst.JsonStr, rst.Exception)
                {
                    Body = rst.RequestBody,
                    ErrorCode = rst.Code.ToString()
                };
            }
        }

        /// <summary>
        /// 获取任务结果
        /// </summary>
        /// <param name="taskId">任务ID</param>
        /// <returns>字幕内容</returns>
        public async Task<AudioToTextResult> GetTaskResult(string taskId,double totalTime)
        {
            // The id goes in the task_ids query string, while the later methods put it in the
            // path.
            string url = $"{Url}?task_ids={taskId}";
            int state = 0;
            AudioToTextResult result = null;
            // Code -1 only marks the result as not yet fetched; the first pass of the loop
            // replaces it.
            HttpResult httpResult = new HttpResult() { Code = -1 };
            int maxRetry = 5;
            int retryCount = 0;
            do
            {
                httpResult = await HttpHelper.HttpGetAsync(url, apiToken);
                if (httpResult.Code == 200)
                {
                    result = JsonHelper.DeserializeObject<AudioToTextResult>(httpResult.JsonStr);
                    // A status other than 200 in a successful response ends polling at once, with
                    // no retry.
                    if (result.status == 200)
                    {
                        if (result.data != null)
                        {
                            // Only the first item's state drives the loop: 1 ends it, a negative
                            // value ends it with the error below, and any other value keeps
                            // polling. When data is null, the state from the previous poll is
                            // kept.
                            state = result.data.items[0].state;
                            Console.WriteLine(state);
                            // Maps service progress 0–100 onto 33–66; Convert.ToInt32 rounds half
                            // to even, so 50% gives 33 + 16 = 49 and 100% gives 66.
                            this.Progress = 33 + Convert.ToInt32((result.data.items[0].progress / 100.00) * 33);
                        }
                    }
                    else
                    {
                        throw new WebServerException(function, "data.status is not 200", url, HttpHelper.GetMethod, httpResult.Code, httpResult.JsonStr, httpResult.Exception)
                        {
                            ErrorCode = result.status.ToString()
                        };
                    }
                }
                else
                {
                    // Every failed poll, whatever its code, counts toward the retry limit.
                    retryCount++;
                    // The counter is never reset after a good poll, so five failures in total, not
                    // five in a row, end the wait, with ErrorCode set to the last HTTP code.
                    if (retryCount == maxRetry)
                    {
                        throw new WebServerException(function, httpResult.Error, url, HttpHelper.GetMethod, httpResult.Code, httpResult.JsonStr, httpResult.Exception)
                        {
                            ErrorCode = httpResult.Code.ToString()
                        };
                    }
                }
                // The delay also runs after the poll that finishes the task, so a completed job
                // still waits one more AwaitTaskDelay before returning.
                await Task.Delay(AwaitTaskDelay);
            } while (state != 1 && state >= 0);

            // A negative state is reported with ErrorCode set to that state, while the other
            // fields describe the last HTTP poll.
            if (state < 0)
            {
                throw new WebServerException(function, httpResult.Error, url, HttpHelper.GetMethod, httpResult.Code, httpResult.JsonStr, httpResult.Exception)
                {
                    ErrorCode = state.ToString()
                };
            }
            return result;
        }

        public async Task<AudioToTextInquireItemData> GetConversationDataTask(string taskId)
        {
            // The id goes in the path here, and any non-200 response throws at once, with no retry
            // count.
            string url = $"{Url}/{taskId}";
            AudioToTextInquireItemData resultData = null;
            do
            {
                HttpResult httpResult = await HttpHelper.HttpGetAsync(url, apiToken);
                if (httpResult.Code != 200)
                {
                    if (httpResult.Exception is TaskCanceledException)
                    {
                        throw httpResult.Exception;
                    }
                    throw new WebServerException(function, httpResult.Error, url, HttpHelper.GetMethod, httpResult.Code, httpResult.JsonStr, httpResult.Exception);
                }
                else
                {
                    // Only data is read from the reply; status and message are not checked, and a
                    // missing body or missing data throws.
                    resultData = JsonHelper.DeserializeObject<AudioToTextInquire>(httpResult.JsonStr)?.data;
                    if (resultData == null)
                    {
                        throw new WebServerException(function, httpResult.Error, url, HttpHelper.GetMethod, httpResult.Code, httpResult.JsonStr, httpResult.Exception);
                    }
                    else
                    {
                        if (resultData != null)
                        {
                            // Same 33–66 mapping as GetTaskResult; for example, 20% gives 33 + 7 =
                            // 40.
                            this.Progress = 33 + Convert.ToInt32((resultData.progress / 100.00) * 33);
                            Console.WriteLine($"当前状态：{resultData.state}，进度：{resultData.progress}%");
                        }
                    }

                    // Unlike GetTaskResult, a negative state is returned rather than thrown, so
                    // the caller must inspect state and error itself.
                    if (resultData?.state < 0)
                    {
                        return resultData;
                    }
                    else if (resultData?.state != 1)
                    {
                        // A fixed 500 ms wait, not AwaitTaskDelay; a finished task (state 1)
                        // leaves the loop without waiting.
                        await Task.Delay(500);
                    }
                    if (resultData == null)
                    {
                        throw new WebServerException(function, httpResult.Error, url, HttpHelper.GetMethod, httpResult.Code, httpResult.JsonStr, httpResult.Exception);
                    }
                }
            } while (resultData?.state != 1);

            return resultData;
        }

        /// <summary>
        /// Returns on the first successful response that has data, whatever its progress or state;
        /// a failed poll or one without data is polled again, up to five failures.
        /// </summary>
        public async Task<SunmmaryResult.SunmmaryResultData> AiTextSummary(string taskId, double totalTime)
        {
            string url = Url + "/" + taskId;
            int state = 0;
            SunmmaryResult summaryResult = null;
            HttpResult httpResult = new HttpResult();
            int maxRetry = 5;
            int retryCount = 0;
            do
            {
                // Each pass adds 1 before its request, so failed or empty polls still move the
                // bar; for example, 66 becomes 68 after two failed polls. A successful poll then
                // replaces the value with the mapped one.
                Progress += 1;
                httpResult = await HttpHelper.HttpGetAsync(url, apiToken);
                if (httpResult.Code == 200)
                {
                    summaryResult = JsonHelper.DeserializeObject<SunmmaryResult>(httpResult.JsonStr);
                    if (summaryResult.status == 200)
                    {
                        if (summaryResult.data != null)
                        {
                            // Maps 0–100 to 66–100; e.g. 40% gives 66 + 14 = 80.
                            Progress = Math.Min(66 + Convert.ToInt32((summaryResult.data.progress / 100.00) * 34),100);

                            return summaryResult.data;
                        }
                    }
                    else
                    {
                        // A JSON status other than 200 throws at once; only HTTP failures are
                        // retried.
                        throw new WebServerException(function, "data.Status is not 200", url, HttpHelper.GetMethod, httpResult.Code, httpResult.JsonStr, httpResult.Exception)
                        {
                            ErrorCode = summaryResult.status.ToString()
                        };
                    }
                }
                else
                {
                    // As in GetTaskResult, failures are counted in total, and the fifth one throws
                    // with the HTTP code as ErrorCode.
                    retryCount++;
                    if (retryCount == maxRetry)
                    {
                        throw new WebServerException(function, httpResult.Error, url, HttpHelper.GetMethod, httpResult.Code, httpResult.JsonStr, httpResult.Exception)
                        {
                            ErrorCode = httpResult.Code.ToString()
                        };
                    }
                }
                await Task.Delay(AwaitTaskDelay);

            } while (state != 1 && state >= 0);

            if (state < 0)
            {
                throw new WebServerException(function, httpResult.Error, url, HttpHelper.GetMethod, httpResult.Code, httpResult.JsonStr, httpResult.Exception);
            }
            return summaryResult.data;
        }

        public async Task<ChatAnswer> AiTextSummaryQAQ(string taskId)
        {

            // prompt_id is fixed at 0; the body carries only it and the task id.
            Dictionary<string, object> obj = new Dictionary<string, object>()
            {
                { "prompt_id", 0 },
                { "task_id", taskId }
            };

            // The endpoint is derived by replacing every "documents" in the base URL with "qaq"; a
            // base URL without that text is used unchanged.
            var url = Url.Replace("documents","qaq");

            try
            {
                
                // The response comes back as a stream, so the answer can be read line by line
                // while it is still arriving.
                var rst = await HttpHelper.HttpPostStream(url,obj, apiToken);
                if (rst.Code != 200 )
                {
                    if (rst.Exception is TaskCanceledException)
                    {
                        throw rst.Exception;
                    }
                    throw new WebServerException(function, rst.Error, url, HttpHelper.PostMethod, rst.Code, rst.JsonStr, rst.Exception)
                    {
                        Body = rst.RequestBody
                    };
                }
                // Each line is parsed as one JSON event. An e of "2" is skipped, "0" carries a
                // text chunk for OnSummaryCharacterReceived, "1" carries the final answer and ends
                // the method, a missing e ends it with null, and any other value throws
                // InvalidDataException. Disposing the reader on return also disposes the response
                // stream.
                using (var reader = new StreamReader(rst.Stream))
                {
                    while (true)
                    {
                        string json = await reader.ReadLineAsync();
                        // If the stream ends without an e of "1", the loop exits and the method
                        // returns null.
                        if (json == null) break;

                        var sseData = Newtonsoft.Json.JsonConvert.DeserializeObject<SSEResult>(json);

                        switch (sseData.e)
                        {
                            case "2":
                                continue;
                            case "1":

                                // d is converted to ChatAnswer, so its keys must match that
                                // class's property names.
                                return sseData.d.ToObject<ChatAnswer>();
                            case "0":
                                string answerChunk = sseData.d.ToObject<string>();
                                OnSummaryCharacterReceived?.Invoke(answerChunk);
                                continue;
                            case null:
                                return null;

                            default:
                                throw new InvalidDataException("JsonError");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure, including WebServerException and cancellation, is written to
                // standard error and then rethrown by the bare throw with its original stack
                // trace.
                Console.Error.WriteLine(ex.Message);
                throw;
            }

            return null;
        }

        public async Task<TranslationResult.TranslationResultData> AiTranslation(string taskId, string language, int selectedType, bool hasTranslated = false, CancellationToken cancellationToken = default)
        {
            // With hasTranslated set, the POST that starts a translation is skipped and the
            // existing result for this language and type is polled directly.
            if (hasTranslated)
            {
                TranslationResult.TranslationResultData translationResult = await GetTranslationResult(taskId, language, selectedType, cancellationToken);
                return translationResult;
            }
            Dictionary<string, object> obj = new Dictionary<string, object>()
            {
                { "language", language },
                { "selected_type", selectedType }
            };
            // The POST carries language and selected_type; its reply is checked only for status
            // 200 before polling starts.
            string url = Url + "/" + taskId + "/translations";
            HttpResult rst = await HttpHelper.HttpPost(url, obj, apiToken, cancellationToken);
            if (rst.Code == 200 && !String.IsNullOrEmpty(rst.JsonStr))
            {
                CreateTaskModel model = JsonHelper.DeserializeObject<CreateTaskModel>(rst.JsonStr);
                if (model.status == 200)
                {
                    TranslationResult.TranslationResultData translationResult = await GetTranslationResult(taskId, language, selectedType, cancellationToken);
                    return translationResult;
                }
                else
                {
                    throw new WebServerException(function, "data.Status is not 200", url, HttpHelper.PostMethod, rst.Code, rst.JsonStr, rst.Exception)
                    {
                        ErrorCode = model.status.ToString()
                    };
                }
            }
            else
            {
                if (rst.Exception is TaskCanceledException)
                {
                    throw rst.Exception;
                }
                throw new WebServerException(function, "data.status is not 200", url, HttpHelper.PostMethod, rst.Code, rst.JsonStr, rst.Exception)
                {
                    Body = rst.RequestBody,
                    ErrorCode = rst.Code.ToString()
                };
            }
        }

        public async Task<TranslationResult.TranslationResultData> GetTranslationResult(string taskId, string language, int selectedType, CancellationToken cancellationToken = default)
        {
            // language and selectedType go into the query string, so the poll returns the
            // translation for that pair.
            string url = Url + "/" + taskId + string.Format("/translations?language={0}&selected_type={1}", language, selectedType);
            int state = 0;
            TranslationResult translationResult = null;
            HttpResult result = new HttpResult() { Code = -1 };
            do
            {
                // Checked at the top of each pass, so cancellation surfaces as
                // OperationCanceledException before the next request; the Task.Delay below does
                // not take the token and always lasts the full second.
                cancellationToken.ThrowIfCancellationRequested();
                result = await HttpHelper.HttpGetAsync(url, apiToken, cancellationToken);
                // A non-200 response is neither counted nor thrown; the loop waits and polls
                // again.
                if (result.Code == 200)
                {
                    translationResult = JsonHelper.DeserializeObject<TranslationResult>(result.JsonStr);
                    if (translationResult.status == 200)
                    {
                        if (translationResult.data != null)
                        {
                            state = translationResult.data.state;
                            // Writes the backing field, so no ProgressCallBack fires, and the
                            // value is the service's raw 0–100 rather than a mapped phase.
                            progress = translationResult.data.progress;
                            if (translationResult.data.state == 1)
                            {
                                // Returning here when state is 1 skips the trailing delay.
                                return translationResult.data;
                            }
                        }
                    }
                    else
                    {
                        throw new WebServerException(function, "data.Status is not 200", url, HttpHelper.GetMethod, result.Code, result.JsonStr, result.Exception)
                        {
                            ErrorCode = translationResult.status.ToString()
                        };
                    }
                }
                await Task.Delay(1000);
            } while (state != 1 && state >= 0);

            if (state < 0)
            {
                // If the last poll failed through cancellation, that exception is rethrown as it
                // is; otherwise ErrorCode is the negative state.
                if (result.Exception is TaskCanceledException)
                {
                    throw result.Exception;
                }
                throw new WebServerException(function, result.Error, url, HttpHelper.GetMethod, result.Code, result.JsonStr, result.Exception)
                {
                    ErrorCode = state.ToString()
                };
            }
            return translationResult?.data;
        }


        /// <summary>
        /// 获取任务热门问题结果。
        /// </summary>
        /// <param name="taskId"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        /// <exception cref="WebServerException"></exception>
        public async Task<QuestionResult.QuestionData> GetQuestionResult(string taskId, CancellationToken cancellationToken = default)
        {
            // Each pass first POSTs to this URL and takes a task id from the reply, then polls the
            // questions under that returned id, so the POST is repeated on every pass.
            string url = Url + "/" + taskId + "/questions";
            int state = 0;
            string id = "";
            QuestionResult questionResult = null;
            HttpResult result = new HttpResult() { Code = -1 };
            do
            {
                // body为空对象{},发起请求，以初始化task_id
                cancellationToken.ThrowIfCancellationRequested();
                var rst = await HttpHelper.HttpPost(url, new { }, apiToken, cancellationToken);
                if (rst.Code == 200)
                {
                    var response = JsonHelper.DeserializeObject<QuestionResult.PostResponseData>(rst.JsonStr);
                    id = response.Data.TaskId;
                }
                else
                {
                    // A non-200 POST throws at once, before any GET is made.
                    throw new WebServerException(function, rst.Error, url, HttpHelper.PostMethod, rst.Code, rst.JsonStr, rst.Exception);
                }

                //获取任务智能问题的任务状态
                result = await HttpHelper.HttpGetAsync(Url + "/" + id + "/questions", apiToken, cancellationToken);
                // A non-200 GET is retried without a limit; the loop waits one second and starts
                // again with a new POST.
                if (result.Code == 200)
                {
                    questionResult = JsonHelper.DeserializeObject<QuestionResult>(result.JsonStr);
                    if (questionResult.status == 200)
                    {
                        if (questionResult.data != null)
                        {
                            state = questionResult.data.state;
                            // As in GetTranslationResult, this writes the backing field, so no
                            // ProgressCallBack fires.
                            progress = questionResult.data.progress;
                            if (questionResult.data.state == 1)
                            {
                                return questionResult.data;
                            }
                        }
                        // Runs when data is null too; the poll then goes on.
                        Console.WriteLine($"当前热门问题状态：{questionResult.data?.state}，进度：{questionResult.data?.progress}%");
                    }
                    else
                    {
                        throw new WebServerException(function, "data.Status is not 200", url, HttpHelper.GetMethod, result.Code, result.JsonStr, result.Exception)
                        {
                            ErrorCode = questionResult.status.ToString()
                        };
                    }
                }

                await Task.Delay(1000);
            } while (state != 1 && state >= 0);

            if (state < 0)
            {
                if (result.Exception is TaskCanceledException)
                {
                    throw result.Exception;
                }
                throw new WebServerException(function, result.Error, url, HttpHelper.GetMethod, result.Code, result.JsonStr, result.Exception)
                {
                    ErrorCode = state.ToString()
                };
            }
            return questionResult?.data;
        }
        /// <summary>
        /// Sends edited translation text and a summary for one language and type; the method
        /// returns true on success and throws otherwise, so it never returns false.
        /// </summary>
        public async Task<bool> UpdateTaskAsync(string taskId, string content, string language, int selectedType, string summary)
        {
            string url = Url + "/" + taskId + "/translations";
            var @object = new { task_id = taskId, content, language, selected_type = selectedType, summary };
            var rst = await HttpHelper.HttpPutAsync(url, @object, apiToken);
            if (rst.Code == 200)
            {
                var response = JsonHelper.DeserializeObject<TranslationResult>(rst.JsonStr);
                // Only status is read from the reply; TranslationResult is used just to reach it.
                if (response.status == 200)
                {
                    return true;
                }
                else
                {
                    throw new WebServerException(function, "data.Status is not 200", url, HttpHelper.PutMethod, rst.Code, rst.JsonStr, rst.Exception)
                    {
                        Body = rst.RequestBody
                    };
                }
            }
            else
            {
                if (rst.Exception is TaskCanceledException)
                {
                    throw rst.Exception;
                }
                throw new WebServerException(function, rst.Error, url, HttpHelper.PutMethod, rst.Code, rst.JsonStr, rst.Exception)
                {
                    Body = rst.RequestBody
                };
            }
        }

        public async Task<bool> OriginalUpdateTaskAsync(string taskId, string title, string content)
        {
            // Same flow as UpdateTaskAsync, but it PUTs the source text and title to the task path
            // itself instead of its translations.
            string url = Url + "/" + taskId;
            var @object = new { task_id = taskId, content, title };
            var rst = await HttpHelper.HttpPutAsync(url, @object, apiToken);
            if (rst.Code == 200)
            {
                var response = JsonHelper.DeserializeObject<TranslationResult>(rst.JsonStr);
                if (response.status == 200)
                {
                    return true;
                }
                else
                {
                    throw new WebServerException(function, "data.Status is not 200", url, HttpHelper.PutMethod, rst.Code, rst.JsonStr, rst.Exception)
                    {
                        Body = rst.RequestBody
                    };
                }
            }
            else
            {
                if (rst.Exception is TaskCanceledException)
                {
                    throw rst.Exception;
                }
                throw new WebServerException(function, rst.Error, url, HttpHelper.PutMethod, rst.Code, rst.JsonStr, rst.Exception)
                {
                    Body = rst.RequestBody
                };
            }
        }

        /// <summary>
        /// Maps a duration to a delay in five bands: over 9000 gives 22000, over 7200 gives 20000,
        /// over 5400 gives 18000, over 3600 gives 12000, and anything else gives 3000. The bounds
        /// are strict, so exactly 7200 gives 18000.
        /// </summary>
        protected virtual int AwaitCheckDelay(double time)
        {
            if (time > 9000.00)
            {
                return 22000;
            }
            if (time > 7200.00)
            {
                return 20000;
            }
            if (time > 5400.00)
            {
                return 18000;
            }
            if (time > 3600.00)
            {
                return 12000;
            }
            return 3000;
        }

        /// <summary>
        /// Milliseconds to wait between polls in GetTaskResult and AiTextSummary; the other polling
        /// loops use their own fixed delays.
        /// </summary>
        protected virtual int AwaitTaskDelay
        {
            get
            {
                return 3000;
            }
        }

        /// <summary>
        /// Base address for every endpoint here, read from GoConfig on each access rather than
        /// stored in the instance; a subclass can override it to send the same flow elsewhere.
        /// </summary>
        protected virtual string Url
        {
            get
            {
                return GoConfig.AudioRecognitionUrl;
            }
        }
    }
}
