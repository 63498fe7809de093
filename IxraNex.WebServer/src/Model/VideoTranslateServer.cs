/*
 * Wraps the video translation HTTP API. Each method builds an endpoint from
 * GoConfig.IxraNexDomain, sends the request through HttpHelper with the caller's apiToken, and
 * unwraps the JSON envelope, whose own status field must be 200. Long jobs run in two steps: a
 * Create… method POSTs the job and returns a server task id, then a Get…TaskResult loop polls that
 * id every AwaitTaskDelay milliseconds, reporting progress until success or a negative state. The
 * Start… methods chain the two steps, so polling only begins after the create call has returned an
 * id. Failures become WebServerException carrying the function label, URL, method, HTTP code and
 * reply, while a TaskCanceledException from the transport is rethrown unwrapped.
 */
using System.Net;
using System.Net.Http;
using IxraNex.WebServer.Exceptions;
using IxraNex.WebServer.Helper;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using IxraNex.WebServer.Model.AITextToVoice;

namespace IxraNex.WebServer.Model
{
    /// <summary>
    /// Every member is static, so the class has no per-instance state; the shared inputs are the
    /// domain setting, SourceParam and the token each caller passes in.
    /// </summary>
    public class VideoTranslateServer
    {
        /// <summary>
        /// Public and writable, so a change here affects every later call. It is sent as the source
        /// query value in GetTranslateRecords and as the source field when a partial audio export
        /// is created.
        /// </summary>
        public static string SourceParam = "windows";

        /// <summary>
        /// Label passed as the first argument to every WebServerException raised here, so errors
        /// from all endpoints in this class report one origin name.
        /// </summary>
        static string function = "VideoTranslateServer";
        /// <summary>
        /// String.Format fills the {0} placeholder in GoConfig.IxraNexDomain with this relative
        /// path. All endpoint properties below are rebuilt each time they are read, so they follow
        /// any change to the domain.
        /// </summary>
        public static string VideoTranslateUrl
        {
            get
            {
                return String.Format(GoConfig.IxraNexDomain, "ai/av/translations");
            }
        }

        /// <summary>
        /// 视频创作支持的语言
        /// </summary>
        public static async Task<List<TranslateLangInfo>> GetVideoTranslateLangs(string appLang, string apiToken)
        {
            // The language list is read from the languages sub-path of TranslateSoundTypeUrl, the
            // open/ endpoint, not from VideoTranslateUrl. appLang is inserted into the query
            // without encoding.
            var url = $"{TranslateSoundTypeUrl}/languages?app_lang={appLang}";
            HttpResult result = await HttpHelper.HttpGetAsync(url, apiToken);
            // Success needs two checks: the HTTP code must be 200, and then the envelope status
            // must also be 200. A 200 reply with any other envelope status still throws, with the
            // raw JSON kept in the exception.
            if (result.Code == (int)HttpStatusCode.OK)
            {
                var deserializeObject = JsonHelper.DeserializeObject<ResultPara<List<TranslateLangInfo>>>(result.JsonStr);
                if (deserializeObject.status == 200)
                {
                    return deserializeObject.data;
                }

                throw new WebServerException(function, "data.status is not 200", url, HttpHelper.GetMethod, result.Code, result.JsonStr, result.Exception);

            }

            // Cancellation is passed through unwrapped, so callers can catch it separately from
            // server errors. Every other transport failure is wrapped, with result.Error as the
            // message.
            if (result.Exception is TaskCanceledException)
            {
                throw result.Exception;
            }

            throw new WebServerException(function, result.Error, url, HttpHelper.GetMethod, result.Code, result.JsonStr, result.Exception);
        }

        public static string VideoTranslateSubtitleUrl
        {
            get
            {
                return String.Format(GoConfig.IxraNexDomain, "ai/av/translations/subtitles");
            }
        }

        public static string VideoTranslateEqutityUrl
        {
            get
            {
                return String.Format(GoConfig.IxraNexDomain, "ai/av/translations/equity");
            }
        }

        public static string VideoTranslateAudioUrl
        {
            get
            {
                return String.Format(GoConfig.IxraNexDomain, "ai/av/translations/speech");
            }
        }
        /// <summary>
        /// 声音种类
        /// </summary>
        public static string TranslateSoundTypeUrl
        {
            get
            {
                // This is the only endpoint under the open/ prefix. Both the language list and the
                // voice categories are built on it, by appending /languages or /categories.
                return String.Format(GoConfig.IxraNexDomain, "open/ai/av/translations/voice");
            }
        }
        /// <summary>
        /// 声音列表
        /// </summary>
        public static string TranslateSoundItemUrl
        {
            get
            {
                return String.Format(GoConfig.IxraNexDomain, "ai/av/translations/voices");
            }
        }

        /// <summary>
        /// 修改声音
        /// </summary>
        public static string UpdataTanslateVoiceToServerUrl
        {
            get
            {
                // The inner {0} survives this String.Format, because only the format string is
                // parsed, not its argument. The returned URL therefore still holds a {0}, which
                // UpdateVoiceToServer fills with a second String.Format; for example, taskid 42
                // yields …/voices/42/settings.
                return String.Format(GoConfig.IxraNexDomain, "ai/av/translations/voices/{0}/settings");
            }
        }
        /// <summary>
        /// 修改字幕
        /// </summary>
        public static string UpdataTanslateSubtitlesToServerUrl
        {
            get
            {
                // Formatted in the same two stages. UpdateSubtitlesToServer fills {0} with the
                // task id, and UpdateSubtitleStyleToServer then appends /styles, so taskid 42
                // gives …/subtitles/42/styles.
                return String.Format(GoConfig.IxraNexDomain, "ai/av/translations/subtitles/{0}");
            }
        }

        /// <summary>
        /// 创建新导出任务
        /// </summary>
        public static string UpdataTanslateExportUrl
        {
            get
            {
                // Shared by the partial and full audio exports and CreateRefreshRecordTask for
                // creating tasks. The export polling loops append /{taskId} to it to read a task's
                // state.
                return String.Format(GoConfig.IxraNexDomain, "ai/av/translations/export");
            }
        }

        public static string VideoTranslateProgressUrl
        {
            get
            {
                return String.Format(GoConfig.IxraNexDomain, "ai/av/translations/task_id/progress");
            }
        }

        public static string VideoTranslateRetryUrl
        {
            get
            {
                return String.Format(GoConfig.IxraNexDomain, "ai/av/translations/retry");
            }
        }

        public static string VideoVoicefavoritesUrl
        {
            get
            {
                return String.Format(GoConfig.IxraNexDomain, "ai/audio/speech/voice/favorites");
            }
        }

        /// <summary>
        /// 开始翻译 (使用任务-分两步)
        /// </summary>
        public static async Task<VideoTranslateData> StartTranslate(object aiParams, string apiToken, Action<int> progressChanged = null, CancellationToken cancellationToken = new CancellationToken())
        {
            // The server task id returned by the POST is the id the polling step queries. The
            // cancellation token only reaches the polling step, so the create request itself
            // cannot be cancelled.
            var taskId = await CreateVideoTranslateSubtitleTask(aiParams, apiToken);
            return await GetVideoTranslateSubtitleTaskResult(taskId, apiToken, progressChanged, cancellationToken);
        }


        private static async Task<string> CreateVideoTranslateSubtitleTask(object aiParams, string apiToken)
        {
            // aiParams is passed to HttpHelper as the request body as given; no fields are added
            // or checked here.
            HttpResult result = await HttpHelper.HttpPost(VideoTranslateSubtitleUrl, aiParams, apiToken);
            // An HTTP 200 with an empty body skips this branch and reaches the final throw, where
            // ErrorCode is the HTTP code 200 rather than an envelope status.
            if (result.Code == (int)HttpStatusCode.OK && !string.IsNullOrEmpty(result.JsonStr))
            {
                CreateTaskModel deserializeObject = JsonHelper.DeserializeObject<CreateTaskModel>(result.JsonStr);
                if (deserializeObject.status == 200)
                {
                    return deserializeObject.data.task_id;
                }
                // Here ErrorCode holds the envelope status, while the throw below holds the HTTP
                // code, so the meaning of ErrorCode depends on which path failed. Body keeps the
                // JSON that was sent.
                throw new WebServerException(function, "data.status is not 200", VideoTranslateSubtitleUrl, HttpHelper.PostMethod, result.Code, result.JsonStr, result.Exception)
                { 
                    Body = result.RequestBody,
                    ErrorCode = deserializeObject.status.ToString()
                };
            }

            if (result.Exception is TaskCanceledException)
            {
                throw result.Exception;
            }

            // The message reads "data.status is not 200" even for transport failures;
            // result.Exception and the HTTP code in ErrorCode tell the two cases apart.
            throw new WebServerException(function, "data.status is not 200", VideoTranslateSubtitleUrl, HttpHelper.PostMethod, result.Code, result.JsonStr, result.Exception)
            {
                Body = result.RequestBody,
                ErrorCode = result.Code.ToString()
            };
        }


        public static async Task<VideoTranslateData> GetVideoTranslateSubtitleTaskResult(
            string taskId,
            string apiToken,
            Action<int> progressChanged = null,
            CancellationToken cancellationToken = default)
        {
            // Polls the task resource at VideoTranslateSubtitleUrl/{taskId}, using the id returned
            // by CreateVideoTranslateSubtitleTask.
            string url = VideoTranslateSubtitleUrl + "/" + taskId;

            // state and step keep the values from the latest successful reply that carried data. A
            // failed poll, or a reply with null data, leaves them unchanged, so the loop test
            // always uses the last known state.
            int state = 0;
            ResultPara<VideoTranslateData> data = null;
            HttpResult result = new HttpResult() { Code = -1 };
            var maxRetry = 5;
            int retryCount = 0;

            // step is read only after the loop, where it decides whether a negative state throws
            // or is returned.
            int step = 0;


            do
            {
                // The token is checked once per poll, before the request. Neither the GET nor the
                // 3 s delay receives the token, so cancellation takes effect only at the start of
                // the next round.
                cancellationToken.ThrowIfCancellationRequested();

                result = await HttpHelper.HttpGetAsync(url, apiToken);
                if (result.Code == (int)HttpStatusCode.OK)
                {

                    // An envelope status other than 200 inside an HTTP 200 reply throws at once
                    // and uses no retries. Only non-200 HTTP codes are counted and retried.
                    data = JsonHelper.DeserializeObject<ResultPara<VideoTranslateData>>(result.JsonStr);

                    if (data.status == 200)
                    {
                        // Progress is reported only when the envelope carries data, once per
                        // successful poll, so the callback can receive the same value several
                        // times in a row.
                        if (data.data != null)
                        {
                            state = data.data.state;
                            step = data.data.step;
                            Console.WriteLine(state);

                            progressChanged?.Invoke(data.data.progress);
                        }
                    }
                    else
                    {
                        throw new WebServerException(function, "data.status is not 200", url, HttpHelper.GetMethod, 
                         result.Code, result.JsonStr, result.Exception) { ErrorCode = data.status.ToString() };
                    }
                }
                else
                {
                    // Every failed poll, whatever its code, counts towards the retry limit. After
                    // the fifth the loop throws. Example: five 401 replies spread over about 15 s
                    // of polling end the wait.
                    // The counter is never reset, so failures need not be consecutive.
                    // Successful polls between them do not restore retries.
                    retryCount++;
                    if (retryCount == maxRetry)
                    {
                        // ErrorCode takes the HTTP code of the fifth failure only, so after mixed
                        // failures, such as three 502s and two 401s, it shows whichever came last.
                        throw new WebServerException(function, result.Error, url, HttpHelper.GetMethod, 
                        result.Code, result.JsonStr, result.Exception) { ErrorCode = result.Code.ToString() };
                    }
                }

                // The delay runs after every poll, including the one that reports success. A task
                // seen finished on the third poll therefore returns after three delays, about 9 s
                // plus request time.
                await Task.Delay(AwaitTaskDelay);
            } while (state != (int)TargetTranslationStatus.TranslateSucess && (state >= 0));
            // A negative state normally throws with the step as ErrorCode, which tells the caller
            // which stage failed. When the step is ExportVideo, the method returns the record
            // instead, so the caller receives data with a negative state and must check it.
            if (state < 0 && step != (int)TargetTranslationStep.ExportVideo)
            {
                throw new WebServerException(function, result.Error, url, HttpHelper.GetMethod, result.Code, result.JsonStr, result.Exception)
                {
                    ErrorCode = data.data.step.ToString()
                };
            }
            // Returns the payload of the last successful reply. Failed polls do not overwrite
            // data, so this is the most recent envelope that was read.
            return data?.data;
        }


        public static async Task<VideoTranslateData> GetVideoTranslateResult(string taskId, string apiToken)
        {
            // A single read of one translation record at VideoTranslateUrl/{taskId}, with no
            // polling and no progress reporting.
            string url = VideoTranslateUrl + "/" + taskId;
            HttpResult result = await HttpHelper.HttpGetAsync(url, apiToken);
            if (result.Code == (int)HttpStatusCode.OK)
            {

                ResultPara<VideoTranslateData> deserializeObject = JsonHelper.DeserializeObject<ResultPara<VideoTranslateData>>(result.JsonStr);
                if (deserializeObject.status == 200)
                {
                    return deserializeObject.data;
                }

                throw new WebServerException(function, "data.status is not 200", url, HttpHelper.GetMethod, result.Code, result.JsonStr, result.Exception);

            }

            if (result.Exception is TaskCanceledException)
            {
                throw result.Exception;
            }
            throw new WebServerException(function, result.Error, url, HttpHelper.GetMethod, result.Code, result.JsonStr, result.Exception);
        }


        public static async Task<TranslationEquityData> GetVideoTranslateEquity(string taskId, int speakerIdentification, string apiToken)
        {
            // This overload limits the equity query to one task by adding task_id. The overload
            // below sends the same query without it, and both send version=2 and the given
            // speaker_identification integer.
            var url = VideoTranslateEqutityUrl + $"?version=2&speaker_identification={speakerIdentification}&task_id={taskId}";
            HttpResult result = await HttpHelper.HttpGetAsync(url, apiToken);
            if (result.Code == (int)HttpStatusCode.OK)
            {

                ResultPara<TranslationEquityData> deserializeObject = JsonHelper.DeserializeObject<ResultPara<TranslationEquityData>>(result.JsonStr);
                if (deserializeObject.status == 200)
                {
                    return deserializeObject.data;
                }

                throw new WebServerException(function, "data.status is not 200", url, HttpHelper.GetMethod, result.Code, result.JsonStr, result.Exception);

            }
            if (result.Exception is TaskCanceledException)
            {
                throw result.Exception;
            }
            throw new WebServerException(function, result.Error, url, HttpHelper.GetMethod, result.Code, result.JsonStr, result.Exception);
        }


        public static async Task<TranslationEquityData> GetVideoTranslateEquity(int speakerIdentification, string apiToken)
        {
            var url = VideoTranslateEqutityUrl + $"?version=2&speaker_identification={speakerIdentification}";
            HttpResult result = await HttpHelper.HttpGetAsync(url, apiToken);
            if (result.Code == (int)HttpStatusCode.OK)
            {

                ResultPara<TranslationEquityData> deserializeObject = JsonHelper.DeserializeObject<ResultPara<TranslationEquityData>>(result.JsonStr);
                if (deserializeObject.status == 200)
                {
                    return deserializeObject.data;
                }

                throw new WebServerException(function, "data.status is not 200", url, HttpHelper.GetMethod, result.Code, result.JsonStr, result.Exception);

            }
            if (result.Exception is TaskCanceledException)
            {
                throw result.Exception;
            }
            throw new WebServerException(function, result.Error, url, HttpHelper.GetMethod, result.Code, result.JsonStr, result.Exception);
        }

        public static async Task<TranslateResultData> StartToCreateParialAudio(string taskId, string apiToken, Action<int> progressChanged = null, CancellationToken cancellationToken = new CancellationToken())
        {
            // The export task id returned here differs from the translation taskId, and it is the
            // id the public GetVideoTranslateAudioTaskResult polls.
            var exportTaskId = await CreateParialTranslateAudioTask(taskId, apiToken);
            return await GetVideoTranslateAudioTaskResult(exportTaskId, apiToken, progressChanged, cancellationToken);

        }


        public static async Task<string> CreateParialTranslateAudioTask(string taskId, string apiToken)
        {
            // The partial export body adds source, gallery_id and version to what
            // CreateFullTranslateAudioTask sends. Both send output_type 1 to the same export
            // endpoint.
            object param = new
            {
                task_id = taskId,
                //output_type = 1 生成配音≠合成视频（混音或者视频转码）
                output_type = 1,
                source = SourceParam,
                gallery_id = 1,
                version = 2
            };
            HttpResult result = await HttpHelper.HttpPost(UpdataTanslateExportUrl, param, apiToken);
            if (result.Code == (int)HttpStatusCode.OK && !string.IsNullOrEmpty(result.JsonStr))
            {
                CreateTaskModel deserializeObject = JsonHelper.DeserializeObject<CreateTaskModel>(result.JsonStr);
                if (deserializeObject.status == 200)
                {
                    return deserializeObject.data.task_id;
                }

                throw new WebServerException(function, "data.status is not 200", UpdataTanslateExportUrl, HttpHelper.PostMethod, result.Code, result.JsonStr, result.Exception)
                {
                    Body = result.RequestBody,
                    ErrorCode = deserializeObject.status.ToString()
                };
            }

            if (result.Exception is TaskCanceledException)
            {
                throw result.Exception;
            }
            throw new WebServerException(function, "data.status is not 200", UpdataTanslateExportUrl, HttpHelper.PostMethod, result.Code, result.JsonStr, result.Exception)
            {
                Body = result.RequestBody,
                ErrorCode = result.Code.ToString()
            };

        }


        /// <summary>
        /// Same polling rules as the subtitle task: 3 s interval, five counted failures, exit on
        /// TranslateSucess or a negative state. Unlike the subtitle poll, any negative state throws,
        /// with the state itself as the ErrorCode.
        /// </summary>
        public static async Task<TranslateResultData> GetVideoTranslateAudioTaskResult(
            string taskId,
            string apiToken,
            Action<int> progressChanged = null,
            CancellationToken cancellationToken = default)
        {
            // The id must be an export task id from a create call, not the translation id, because
            // it is appended to the export URL.
            string url = UpdataTanslateExportUrl + "/" + taskId;

            int state = 0;
            ResultPara<TranslateResultData> data = null;
            HttpResult result = new HttpResult() { Code = -1 };
            var maxRetry = 5;
            int retryCount = 0;

            do
            {
                cancellationToken.ThrowIfCancellationRequested();

                result = await HttpHelper.HttpGetAsync(url, apiToken);
                if (result.Code == (int)HttpStatusCode.OK)
                {

                    // Unlike the subtitle poll, no step is read here, so no stage is exempt from
                    // the negative-state throw after the loop.
                    data = JsonHelper.DeserializeObject<ResultPara<TranslateResultData>>(result.JsonStr);

                    if (data.status == 200)
                    {
                        if (data.data != null)
                        {
                            state = data.data.state;
                            Console.WriteLine(state);

                            progressChanged?.Invoke(data.data.progress);
                        }
                    }
                    else
                    {
                        throw new WebServerException(function, "data.status is not 200", url, HttpHelper.GetMethod, result.Code, result.JsonStr, result.Exception)
                        {
                            ErrorCode = data.status.ToString()
                        };
                    }
                }
                else
                {
                    retryCount++;
                    if (retryCount == maxRetry)
                    {
                        throw new WebServerException(function, result.Error, url, HttpHelper.GetMethod, result.Code, result.JsonStr, result.Exception)
                        {
                            ErrorCode = result.Code.ToString()
                        };
                    }
                }

                await Task.Delay(AwaitTaskDelay);
            } while (state != (int)TargetTranslationStatus.TranslateSucess && (state >= 0));
            if (state < 0)
            {
                throw new WebServerException(function, result.Error, url, HttpHelper.GetMethod, result.Code, result.JsonStr, result.Exception)
                {
                    ErrorCode = state.ToString()
                };
            }
            return data?.data;
        }


        /// <summary>
        /// 任务列表
        /// </summary>
        /// <returns></returns>
        public static async Task<TranslateRecordDataPara> GetTranslateRecords(string apiToken, int page, string fileText = "")
        {
            // Requests pages of 20 records ordered by updated_at. Only fileText is URL-encoded,
            // and the empty default sends key_words with no value.
            string url = VideoTranslateUrl + $"?page={page}&per_page=20&key_words={WebUtility.UrlEncode(fileText)}&source={SourceParam}&version=1&order_by=updated_at";
            ResultPara<TranslateRecordDataPara> deserializeObject = null;
            HttpResult result = await HttpHelper.HttpGetAsync(url, apiToken);
            if (result.Code == (int)HttpStatusCode.OK)
            {
                deserializeObject = JsonHelper.DeserializeObject<ResultPara<TranslateRecordDataPara>>(result.JsonStr);
                if (deserializeObject.status == 200)
                {
                    return deserializeObject.data;
                }

                throw new WebServerException(function, "data.status is not 200", url, HttpHelper.GetMethod, result.Code, result.JsonStr, result.Exception);

            }

            if (result.Exception is TaskCanceledException)
            {
                throw result.Exception;
            }
            throw new WebServerException(function, result.Error, url, HttpHelper.GetMethod, result.Code, result.JsonStr, result.Exception);
        }

        public static async Task<SoundCategoriesData> GetTranslationSoundTypesAsync(string translationLang, string appLang, string apiToken, CancellationToken cancellationToken = default)
        {
            string url = $"{TranslateSoundTypeUrl}/categories?language={translationLang}&app_lang={appLang}";
            HttpResult result = await HttpHelper.HttpGetAsync(url, apiToken, cancellationToken);
            // Only transport and HTTP errors throw here. The envelope status is never checked, so
            // an HTTP 200 reply with any status returns whatever data it carries.
            if (result.Code != (int)HttpStatusCode.OK)
            {
                if (result.Exception is TaskCanceledException)
                {
                    throw result.Exception;
                }

                throw new WebServerException(function, result.Error, url, HttpHelper.GetMethod, result.Code, result.JsonStr, result.Exception);
            }

            var deserializeObject = JsonHelper.DeserializeObject<SoundCategoriesResult>(result.JsonStr);

            // If deserialization gives null or the payload has no data, the method logs to the
            // console and returns null instead of throwing, so callers must handle null.
            if (deserializeObject?.data == null)
            {
                Console.WriteLine("Failed to deserialize JSON or data is null.");
            }
            return deserializeObject?.data;
        }


        public static async Task<VoicesData> GetVoicesAsync(string paramsStr, string apiToken, CancellationToken cancellationToken = default)
        {

            // paramsStr is appended after '?' exactly as given, so the caller must supply an
            // already encoded query string.
            string url = $"{TranslateSoundItemUrl}?{paramsStr}";
            HttpResult result = await HttpHelper.HttpGetAsync(url, apiToken, cancellationToken);
            if (result.Code != (int)HttpStatusCode.OK)
            {
                if (result.Exception is TaskCanceledException)
                {
                    throw result.Exception;
                }

                throw new WebServerException(function, result.Error, url, HttpHelper.GetMethod, result.Code, result.JsonStr, result.Exception);
            }
            var deserializeObject = JsonHelper.DeserializeObject<VoicesResult>(result.JsonStr);
            // Same null handling as the category request: the problem is logged, not thrown, and
            // null is returned.
            if (deserializeObject?.data == null)
            {
                Console.WriteLine("Failed to deserialize JSON or data is null.");
            }
            return deserializeObject?.data;
        }


        public static async Task<TranslateResultData> TranslateSingleSubtitle(string taskId, string subtitle, string apiToken, Action<int> progressChanged = null)
        {
            // Translating a single subtitle also takes two steps: a POST to the translate sub-path
            // returns a task id, and GetSingleSubtitleTaskResult polls that id. No cancellation
            // token exists anywhere on this path.
            var exportTaskId = await CreateTranslateSingleSubtitleTask(taskId, subtitle, apiToken);
            return await GetSingleSubtitleTaskResult(exportTaskId, apiToken, progressChanged);

        }

        private static async Task<string> CreateTranslateSingleSubtitleTask(string taskId, string subtitle, string apiToken)
        {
            // The shorthand member keeps the JSON field name subtitle; task_id links the line to
            // its translation.
            object param = new
            {
                subtitle,
                task_id = taskId,
            };
            string url = VideoTranslateSubtitleUrl + "/translate";
            HttpResult result = await HttpHelper.HttpPost(url, param, apiToken);
            if (result.Code == (int)HttpStatusCode.OK && !string.IsNullOrEmpty(result.JsonStr))
            {
                CreateTaskModel deserializeObject = JsonHelper.DeserializeObject<CreateTaskModel>(result.JsonStr);
                if (deserializeObject.status == 200)
                {
                    return deserializeObject.data.task_id;
                }

                throw new WebServerException(function, "data.status is not 200", url, HttpHelper.PostMethod,
                    result.Code, result.JsonStr, result.Exception)
                {
                    Body = result.RequestBody,
                    ErrorCode = deserializeObject.status.ToString()
                };
            }

            if (result.Exception is TaskCanceledException)
            {
                throw result.Exception;
            }

            throw new WebServerException(function, "data.status is not 200", url, HttpHelper.PostMethod,
                    result.Code, result.JsonStr, result.Exception)
            {
                Body = result.RequestBody,
                ErrorCode = result.Code.ToString()
            };
        }

        private static async Task<TranslateResultData> GetSingleSubtitleTaskResult(
           string taskId,
           string apiToken,
           Action<int> progressChanged = null)
        {
            // The polled URL puts /translate/ before the id, unlike the subtitle task poll, which
            // appends the id directly.
            string url = VideoTranslateSubtitleUrl + "/translate/" + taskId;

            int state = 0;
            ResultPara<TranslateResultData> data = null;
            HttpResult result = new HttpResult() { Code = -1 };
            var maxRetry = 5;
            int retryCount = 0;

            // With no cancellation check, this loop ends only on Sucess, on a negative state other
            // than OvertimeError, on an envelope status other than 200, or on the fifth failed
            // poll.
            do
            {

                result = await HttpHelper.HttpGetAsync(url, apiToken);
                if (result.Code == (int)HttpStatusCode.OK)
                {

                    data = JsonHelper.DeserializeObject<ResultPara<TranslateResultData>>(result.JsonStr);

                    if (data.status == 200)
                    {
                        if (data.data != null)
                        {
                            state = data.data.state;
                            Console.WriteLine(state);

                            progressChanged?.Invoke(data.data.progress);
                        }
                    }
                    else
                    {
                        throw new WebServerException(function, "data.status is not 200", url, HttpHelper.GetMethod, result.Code, result.JsonStr, result.Exception)
                        {
                            ErrorCode = data.status.ToString()
                        };
                    }
                }
                else
                {
                    retryCount++;
                    if (retryCount == maxRetry)
                    {
                        throw new WebServerException(function, result.Error, url, HttpHelper.GetMethod, result.Code, result.JsonStr, result.Exception)
                        {
                            ErrorCode = result.Code.ToString()
                        };
                    }
                }

                await Task.Delay(AwaitTaskDelay);
            } while (state != (int)SingleSubtitleTranslateStatus.Sucess && (state >= 0 || state == (int)SingleSubtitleTranslateStatus.OvertimeError));
            // The loop can only exit with Sucess or with a negative state other than
            // OvertimeError, because the condition keeps polling while state equals OvertimeError,
            // whatever its sign. Any negative exit throws, with the state as ErrorCode.
            if (state < 0)
            {
                throw new WebServerException(function, result.Error, url, HttpHelper.GetMethod, result.Code, result.JsonStr, result.Exception)
                {
                    ErrorCode = state.ToString()
                };
            }
            return data?.data;
        }

        /// <summary>
        /// 记录关联的云创
        /// </summary>
        /// <returns></returns>
        public static async Task<int> GetRecordAssociationResult(string taskId, string apiToken)
        {
            // Reads the number of items that reference this record from the refs sub-resource.
            var url = VideoTranslateUrl + "/" + taskId + "/refs";
            HttpResult result = await HttpHelper.HttpGetAsync(url, apiToken);
            if (result.Code == (int)HttpStatusCode.OK)
            {

                // The reply is parsed as a raw JObject rather than a typed model. If status or
                // data.total_count is missing, the cast or the indexer throws, and that exception
                // is not wrapped in WebServerException.
                JObject deserializeObject = JObject.Parse(result.JsonStr);
                if ((int)deserializeObject["status"] == 200)
                {
                    return (int)deserializeObject["data"]["total_count"];
                }

                throw new WebServerException(function, "data.status is not 200", url, HttpHelper.GetMethod, result.Code, result.JsonStr, result.Exception);

            }
            if (result.Exception is TaskCanceledException)
            {
                throw result.Exception;
            }
            throw new WebServerException(function, result.Error, url, HttpHelper.GetMethod, result.Code, result.JsonStr, result.Exception);
        }

        /// <summary>
        /// 删除翻译任务
        /// </summary>
        /// <param name="taskId"></param>
        /// <param name="type">删除类型 1软删除 2硬删除</param>
        /// <param name="apiToken"></param>
        /// <returns></returns>
        public static async Task<bool> DeleteRecord(string taskId, int type, string apiToken)
        {
            // A single delete uses HTTP DELETE with the type in the request body, while
            // DeleteRecords uses a POST to batch/delete. The documented types 1 and 2 are passed
            // on without a local check.
            object param = new
            {
                type
            };
            var url = VideoTranslateUrl + "/" + taskId;
            HttpResult result = await HttpHelper.HttpDeleteAsync(url, param, apiToken);
            if (result.Code == (int)HttpStatusCode.OK)
            {
                CreateTaskModel deserializeObject = JsonHelper.DeserializeObject<CreateTaskModel>(result.JsonStr);
                if (deserializeObject.status == 200)
                {
                    return true;
                }

                throw new WebServerException(function, "data.status is not 200", url, HttpHelper.DeleteMethod, result.Code, result.JsonStr, result.Exception);
            }
            if (result.Exception is TaskCanceledException)
            {
                throw result.Exception;
            }
            throw new WebServerException(function, result.Error, url, HttpHelper.DeleteMethod, result.Code, result.JsonStr, result.Exception);
        }

        /// <summary>
        /// 删除翻译任务(批量)
        /// </summary>
        /// <param name="taskIds"></param>
        /// <param name="type">删除类型 1软删除 2硬删除</param>
        /// <param name="apiToken"></param>
        /// <returns></returns>
        public static async Task<bool> DeleteRecords(List<string> taskIds, int type, string apiToken)
        {
            // taskIds is serialized as a JSON array under task_ids. An empty or null list is sent
            // as it is, with no local check.
            object param = new
            {
                task_ids = taskIds,
                type
            };
            string url = VideoTranslateUrl + "/batch/delete";
            HttpResult result = await HttpHelper.HttpPost(url, param, apiToken);
            if (result.Code == (int)HttpStatusCode.OK && !string.IsNullOrEmpty(result.JsonStr))
            {
                CreateTaskModel deserializeObject = JsonHelper.DeserializeObject<CreateTaskModel>(result.JsonStr);
                if (deserializeObject.status == 200)
                {
                    return true;
                }

                throw new WebServerException(function, "data.status is not 200", url, HttpHelper.PostMethod, result.Code, result.JsonStr, result.Exception)
                {
                    Body = result.RequestBody,
                    ErrorCode = deserializeObject.status.ToString()
                };
            }

            if (result.Exception is TaskCanceledException)
            {
                throw result.Exception;
            }
            throw new WebServerException(function, "data.status is not 200", url, HttpHelper.PostMethod, result.Code, result.JsonStr, result.Exception)
            {
                Body = result.RequestBody,
                ErrorCode = result.Code.ToString()
            };
        }


        public static async Task<TranslateResultData> StartToCreateFullAudio(string taskId, string apiToken, Action<int> progressChanged = null, CancellationToken cancellationToken = new CancellationToken())
        {
            // Same two steps as StartToCreateParialAudio, but the create body carries only task_id
            // and output_type, and polling goes through the private
            // GetTranslateFullAudioTaskResult.
            var exportTaskId = await CreateFullTranslateAudioTask(taskId, apiToken);

            return await GetTranslateFullAudioTaskResult(exportTaskId, apiToken, progressChanged, cancellationToken);

        }


        private static async Task<string> CreateFullTranslateAudioTask(string taskId, string apiToken)
        {
            object param = new
            {
                task_id = taskId,
                //output_type=1 生成配音
                output_type=1
            };
            HttpResult result = await HttpHelper.HttpPost(UpdataTanslateExportUrl, param, apiToken);
            if (result.Code == (int)HttpStatusCode.OK && !string.IsNullOrEmpty(result.JsonStr))
            {
                CreateTaskModel deserializeObject = JsonHelper.DeserializeObject<CreateTaskModel>(result.JsonStr);
                if (deserializeObject.status == 200)
                {
                    return deserializeObject.data.task_id;
                }

                throw new WebServerException(function, "data.status is not 200", UpdataTanslateExportUrl, HttpHelper.PostMethod, result.Code,
                    result.JsonStr, result.Exception)
                {
                    Body = result.RequestBody,
                    ErrorCode = deserializeObject.status.ToString()
                };
            }

            if (result.Exception is TaskCanceledException)
            {
                throw result.Exception;
            }

            throw new WebServerException(function, "data.status is not 200", UpdataTanslateExportUrl, HttpHelper.PostMethod, result.Code,
                    result.JsonStr, result.Exception)
            {
                Body = result.RequestBody,
                ErrorCode = result.Code.ToString()
            };
        }


        /// <summary>
        /// Same polling rules as GetVideoTranslateAudioTaskResult: 3 s interval, five counted
        /// failures, and any negative state throws.
        /// </summary>
        private static async Task<TranslateResultData> GetTranslateFullAudioTaskResult(
            string taskId,
            string apiToken,
            Action<int> progressChanged = null,
            CancellationToken cancellationToken = default)
        {
            string url = UpdataTanslateExportUrl + "/" + taskId;

            int state = 0;
            ResultPara<TranslateResultData> data = null;
            HttpResult result = new HttpResult() { Code = -1 };
            var maxRetry = 5;
            int retryCount = 0;

            do
            {
                cancellationToken.ThrowIfCancellationRequested();

                result = await HttpHelper.HttpGetAsync(url, apiToken);
                if (result.Code == (int)HttpStatusCode.OK)
                {

                    data = JsonHelper.DeserializeObject<ResultPara<TranslateResultData>>(result.JsonStr);

                    if (data.status == 200)
                    {
                        if (data.data != null)
                        {
                            state = data.data.state;
                            Console.WriteLine(state);

                            progressChanged?.Invoke(data.data.progress);
                        }
                    }
                    else
                    {
                        throw new WebServerException(function, "data.status is not 200", url, HttpHelper.GetMethod, result.Code, result.JsonStr, result.Exception)
                        {
                            ErrorCode = data.status.ToString()
                        };
                    }
                }
                else
                {
                    retryCount++;
                    if (retryCount == maxRetry)
                    {
                        throw new WebServerException(function, result.Error, url, HttpHelper.GetMethod, result.Code, result.JsonStr, result.Exception)
                        {
                            ErrorCode = result.Code.ToString()
                        };
                    }
                }

                await Task.Delay(AwaitTaskDelay);
            } while (state != (int)TargetTranslationStatus.TranslateSucess && (state >= 0));
            if (state < 0)
            {
                throw new WebServerException(function, result.Error, url, HttpHelper.GetMethod, result.Code, result.JsonStr, result.Exception)
                {
                    ErrorCode = state.ToString()
                };
            }
            return data?.data;
        }

        public static async Task<TranslateRecordProgressPara> GetTranslateProgressTaskResult(List<string> taskIds, string apiToken, CancellationToken cancellationToken = default)
        {
            // A null or empty id list returns null without sending a request. An unhandled HTTP
            // code also returns null, so null means no update rather than an error.
            if (taskIds == null || taskIds.Count == 0)
            {
                return null;
            }

            // Ids are joined with commas into one query value without URL encoding; for example,
            // the ids a1 and b2 give task_ids=a1,b2.
            string ids = string.Join(",", taskIds);
            var url = VideoTranslateProgressUrl + $"?version=1&task_ids={ids}";
            // The token is checked before the request and is also passed to HttpHelper for the GET
            // itself, unlike the polling loops.
            cancellationToken.ThrowIfCancellationRequested();
            HttpResult result = await HttpHelper.HttpGetAsync(url, apiToken, cancellationToken);
            if (result.Code == (int)HttpStatusCode.OK)
            {
                ResultPara<TranslateRecordProgressPara> deserializeObject = JsonHelper.DeserializeObject<ResultPara<TranslateRecordProgressPara>>(result.JsonStr);
                if (deserializeObject.status == 200)
                {
                    return deserializeObject.data;
                }
                throw new WebServerException(function, "data.status is not 200", url, HttpHelper.GetMethod, result.Code, result.JsonStr, result.Exception)
                {
                    ErrorCode = deserializeObject.status.ToString()
                };
            }
            else if (result.Code > 500)
            {
                throw new WebServerException(function, result.Error, url, HttpHelper.GetMethod, result.Code, result.JsonStr, result.Exception)
                {
                    ErrorCode = result.Code.ToString()
                };
            }

            // Only HTTP codes above 500 throw. Any other non-OK code, 500 itself included, reaches
            // this line, and the caller gets null with no exception.
            return null;
        }

        public static async Task<string> CreateTranslateRetryTask(string taskId, string apiToken)
        {
            // type is fixed at 2. The value returned is the task_id from the reply envelope, not
            // the taskId passed in.
            object param = new
            {
                task_id = taskId,
                type = 2
            };
            HttpResult result = await HttpHelper.HttpPost(VideoTranslateRetryUrl, param, apiToken);

            if (result.Code == (int)HttpStatusCode.OK && !string.IsNullOrEmpty(result.JsonStr))
            {
                CreateTaskModel deserializeObject = JsonHelper.DeserializeObject<CreateTaskModel>(result.JsonStr);
                if (deserializeObject.status == 200)
                {
                    return deserializeObject.data.task_id;
                }

                throw new WebServerException(function, "data.status is not 200", VideoTranslateRetryUrl, HttpHelper.PostMethod, result.Code,
                    result.JsonStr, result.Exception)
                {
                    Body = result.RequestBody,
                    ErrorCode = deserializeObject.status.ToString()
                };
            }

            if (result.Exception is TaskCanceledException)
            {
                throw result.Exception;
            }

            throw new WebServerException(function, "data.status is not 200", VideoTranslateRetryUrl, HttpHelper.PostMethod, result.Code,
                   result.JsonStr, result.Exception)
            {
                Body = result.RequestBody,
                ErrorCode = result.Code.ToString()
            };
        }

        public static async Task<string> CreateRefreshRecordTask(object aiParams, string apiToken)
        {
            // Posts a body built by the caller to the export endpoint, so that body decides what
            // kind of export is created. Only the task id is returned, and no polling starts here.
            HttpResult result = await HttpHelper.HttpPost(UpdataTanslateExportUrl, aiParams, apiToken);
            if (result.Code == (int)HttpStatusCode.OK && !string.IsNullOrEmpty(result.JsonStr))
            {
                CreateTaskModel deserializeObject = JsonHelper.DeserializeObject<CreateTaskModel>(result.JsonStr);
                if (deserializeObject.status == 200)
                {
                    return deserializeObject.data.task_id;
                }

                throw new WebServerException(function, "data.status is not 200", UpdataTanslateExportUrl, HttpHelper.PostMethod, result.Code,
                    result.JsonStr, result.Exception)
                {
                    Body = result.RequestBody,
                    ErrorCode = deserializeObject.status.ToString()
                };
            }

            if (result.Exception is TaskCanceledException)
            {
                throw result.Exception;
            }

            throw new WebServerException(function, "data.status is not 200", UpdataTanslateExportUrl, HttpHelper.PostMethod, result.Code,
                   result.JsonStr, result.Exception)
            {
                Body = result.RequestBody,
                ErrorCode = result.Code.ToString()
            };
        }

        /// <summary>
        /// Each Update… wrapper from here on only chooses a URL; UpdateToServer handles the PUT and
        /// the status check.
        /// </summary>
        public static async Task<bool> UpdateVoiceToServer(string taskid, object aiParams, string apiToken)
        {
            return await UpdateToServer(string.Format(UpdataTanslateVoiceToServerUrl, taskid), aiParams, apiToken);
        }
        public static async Task<bool> UpdateSubtitleStyleToServer(string taskid, object aiParams, string apiToken)
        {
            return await UpdateToServer(string.Format(UpdataTanslateSubtitlesToServerUrl, taskid) + "/styles", aiParams, apiToken);
        }
        public static async Task<bool> UpdateSubtitlesToServer(string taskid, object aiParams, string apiToken)
        {

            return await UpdateToServer(string.Format(UpdataTanslateSubtitlesToServerUrl, taskid), aiParams, apiToken);
        }

        public static async Task<bool> UpdateTranslateAudioTypeToServer(string taskid, object aiParams, string apiToken)
        {
            // The audio type, the subtitle language display and the task name all PUT to the same
            // record URL, VideoTranslateUrl/{taskid}. The body the caller sends decides which
            // fields change.
            return await UpdateToServer(VideoTranslateUrl + "/" + taskid, aiParams, apiToken);
        }

        public static async Task<bool> UpdateSubtitleLangDisplayToServer(string taskid, object aiParams, string apiToken)
        {
            return await UpdateToServer(VideoTranslateUrl + "/" + taskid, aiParams, apiToken);
        }

        public static async Task<bool> UpdateTranslateNameToServer(string taskid, string name, string apiToken)
        {
            // id repeats, inside the body, the task id that is already in the URL.
            object aiParams = new
            {
                id = taskid,
                task_name = name
            };
            return await UpdateToServer(VideoTranslateUrl + "/" + taskid, aiParams, apiToken);
        }


        //收藏声音
        public static async Task<bool> UpdateVoicefavoritesToServer(int voiceId, string apiToken)
        {
            // type is fixed at 1, and voiceId is sent as voice_id to the favorites endpoint by
            // POST rather than through UpdateToServer.
            object param = new
            {
                type = 1,
                voice_id = voiceId
            };
            HttpResult result = await HttpHelper.HttpPost(VideoVoicefavoritesUrl, param, apiToken);
            if (result.Code == (int)HttpStatusCode.OK && !string.IsNullOrEmpty(result.JsonStr))
            {
                CreateTaskModel deserializeObject = JsonHelper.DeserializeObject<CreateTaskModel>(result.JsonStr);
                if (deserializeObject.status == 200)
                {
                    return true;
                }

                throw new WebServerException(function, "data.status is not 200", VideoVoicefavoritesUrl, HttpHelper.PostMethod, result.Code, result.JsonStr, result.Exception)
                {
                    Body = result.RequestBody,
                    ErrorCode = deserializeObject.status.ToString()
                };
            }

            if (result.Exception is TaskCanceledException)
            {
                throw result.Exception;
            }

            throw new WebServerException(function, "data.status is not 200", VideoVoicefavoritesUrl, HttpHelper.PostMethod, result.Code, result.JsonStr, result.Exception)
            {
                Body = result.RequestBody,
                ErrorCode = result.Code.ToString()
            };
        }
        /// <summary>
        /// 修改封面
        /// </summary>
        /// <param name="requestData"></param>
        public static async Task<bool> UpdateAudioCoverr(string uniqid, object requestData, string apiToken)
        {
            // The cover update targets videos/{uniqid} under the domain, outside the translations
            // path, but it uses the same PUT handling.
            return await UpdateToServer(String.Format(GoConfig.IxraNexDomain, $"videos/{uniqid}"), requestData, apiToken);
        }
        public static async Task<bool> UpdateToServer(string url, object aiParams, string apiToken)
        {
            // Sends aiParams as the PUT body. The reply is read as MultiHistoryResult only for its
            // status field.
            HttpResult result = await HttpHelper.HttpPutAsync(url, aiParams, apiToken);
            if (result.Code == (int)HttpStatusCode.OK)
            {
                MultiHistoryResult multiHistoryResult = JsonHelper.DeserializeObject<MultiHistoryResult>(result.JsonStr);
                // Status 19470 is accepted as success along with 200. Any other envelope status
                // throws, with the raw reply attached.
                if (multiHistoryResult.status == 200 || multiHistoryResult.status == 19470)
                {
                    return true;
                }
                throw new WebServerException(function, "data.status is not 200", url, HttpHelper.PutMethod, result.Code, result.JsonStr, result.Exception);

            }
            if (result.Exception is TaskCanceledException)
            {
                throw result.Exception;
            }

            throw new WebServerException(function, result.Error, url, HttpHelper.PutMethod, result.Code, result.JsonStr, result.Exception);
        }

        /// <summary>
        /// The poll interval, in milliseconds, for all four task loops. Each loop awaits it after
        /// every poll, successful or failed, and the wait is not tied to any cancellation token.
        /// </summary>
        protected static int AwaitTaskDelay
        {
            get
            {
                return 3000;
            }
        }
    }
}
