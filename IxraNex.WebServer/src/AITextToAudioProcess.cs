/*
 * Wraps a remote text-to-speech service in async methods that build URLs or bodies from two
 * overridable base addresses, send them through HttpHelper with the stored API token, and turn the
 * JSON replies into model objects. Most calls share one error path: a non-200 code rethrows the
 * TaskCanceledException carried in the result, or else raises a WebServerException tagged with the
 * constructor's function label. A missing data payload is usually logged to the console and
 * returned as null. Speech, multi-voice, synthesis and translation work each run as a create
 * request that yields a task id, followed by a polling loop on a status URL, and progress goes out
 * through the Progress setter to ProgressCallBack. The help-write request instead reads a streamed
 * reply line by line, pushing text chunks to OnCharacterReceived until a final answer or another
 * event ends it.
 */
using Newtonsoft.Json;
using IxraNex.WebServer.Exceptions;
using IxraNex.WebServer.Helper;
using IxraNex.WebServer.Model;
using IxraNex.WebServer.Model.AITextToVoice;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using static IxraNex.WebServer.Model.AITextToVoice.HelpWriteRequestResult;

namespace IxraNex.WebServer;

/// <summary>
/// Each instance holds one function label for error reports and one mutable token. The polling
/// loops read the token field on every request, so a RefreshToken call during a poll takes effect
/// on the next status request.
/// </summary>
public class AITextToAudioProcess
{
    /// <summary>
    /// Receives each text chunk from HelpWriteRequest events with code "0". It is a plain field
    /// rather than an event, so assigning it replaces any earlier handler instead of adding one.
    /// </summary>
    public Action<string> OnCharacterReceived;
    /// <summary>
    /// Both base addresses are virtual, so a subclass can redirect every request. The Open address
    /// serves lookups such as languages, categories, stories, keywords, language detection and
    /// background music. The Auth address serves voices, favorites, speech, translation,
    /// multi-voice tasks, equity and history.
    /// </summary>
    protected virtual string TextToSpeechOpenUrl => GoConfig.TextToSpeechOpenUrl;

    protected virtual string TextToSpeechAuthUrl => GoConfig.TextToSpeechAuthUrl;

    /// <summary>
    /// Passed as the first argument of every WebServerException built here, except in
    /// GetMultipleSpeechResult, which passes its own method name instead.
    /// </summary>
    private readonly string function;
    private string apiToken;


    public AITextToAudioProcess(string function, string apiToken)
    {
        this.function = function;
        this.apiToken = apiToken;
    }

    /// <summary>
    /// Raised on every Progress assignment, even when the value is unchanged. It runs on whatever
    /// thread resumes the awaiting method.
    /// </summary>
    public event Action<int> ProgressCallBack;

    private int progress;

    /// <summary>
    /// Only UpdateProgress writes this property in the shown code. One speech run typically reports
    /// 10, then 30, then polled values, then 100.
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

    public void RefreshToken(string newToken)
    {
        apiToken = newToken;
    }

    /// <summary>
    /// Returns null rather than throwing when the reply parses but has no data. In that case the
    /// console line carries the lang value. The lang value is inserted into the query without
    /// escaping.
    /// </summary>
    public async Task<List<LanguageItem>> GetTranslationLanguagesAsync(string lang, CancellationToken cancellationToken = default)
    {
        var url = $"{TextToSpeechOpenUrl}/voice/languages?app_lang={lang}";
        var httpResult = await HttpHelper.HttpGetAsync(url, apiToken, cancellationToken);
        // HttpHelper reports failures through Code instead of throwing. A cancelled request is
        // raised as its original TaskCanceledException, so callers can tell cancellation apart
        // from a WebServerException.
        if (httpResult.Code != 200)
        {
            if (httpResult.Exception is TaskCanceledException)
                throw httpResult.Exception;
            else
                throw new WebServerException(function, httpResult.Error, url, HttpHelper.GetMethod, httpResult.Code, httpResult.JsonStr, httpResult.Exception);
        }
        var translationLanguageResult = JsonHelper.DeserializeObject<TranslationLanguageResult>(httpResult.JsonStr);
        if (translationLanguageResult?.data == null)
        {
            Console.WriteLine(lang + ":Failed to deserialize JSON or data is null.");
        }
        return translationLanguageResult?.data;
    }
    /// <summary>
    /// Lists voice categories for the language being spoken; appLang appears to select the display
    /// language of the reply. Neither code is URL-escaped. A missing payload yields null.
    /// </summary>
    public async Task<SoundCategoriesData> GetTranslationSoundTypesAsync(string translationLang, string appLang, CancellationToken cancellationToken = default)
    {
        var url = $"{TextToSpeechOpenUrl}/voice/categories?language={translationLang}&app_lang={appLang}";
        var httpResult = await HttpHelper.HttpGetAsync(url, apiToken, cancellationToken);
        if (httpResult.Code != 200)
        {
            if (httpResult.Exception is TaskCanceledException)
                throw httpResult.Exception;
            else
                throw new WebServerException(function, httpResult.Error, url, HttpHelper.GetMethod, httpResult.Code, httpResult.JsonStr, httpResult.Exception);
        }
        var soundCategoriesResult = JsonHelper.DeserializeObject<SoundCategoriesResult>(httpResult.JsonStr);
        if (soundCategoriesResult?.data == null)
        {
            Console.WriteLine("Failed to deserialize JSON or data is null.");
        }
        return soundCategoriesResult?.data;
    }



    /// <summary>
    /// The version=2 parameter is fixed in both URL forms. soundType and both language codes go
    /// into the query unescaped, while text is escaped only in the branch that sends it.
    /// </summary>
    public async Task<VoicesData> GetVoicesAsync(string soundType, string appLang, string translationLang, string text, int type = 0, CancellationToken cancellationToken = default)
    {
        string url;
        // Type 1 leaves out the text parameter and sends type; every other value sends the text,
        // escaped, and no type.
        if (type == 1)
        {
            url = $"{TextToSpeechAuthUrl}/voices?category={soundType}&language={appLang}&text_language={translationLang}&version=2&type={type}";
        }
        else
        {
            url = $"{TextToSpeechAuthUrl}/voices?category={soundType}&language={appLang}&text={WebUtility.UrlEncode(text)}&text_language={translationLang}&version=2";
        }
        var httpResult = await HttpHelper.HttpGetAsync(url, apiToken, cancellationToken);
        if (httpResult.Code != 200)
        {
            if (httpResult.Exception is TaskCanceledException)
                throw httpResult.Exception;
            else
                throw new WebServerException(function, httpResult.Error, url, HttpHelper.GetMethod, httpResult.Code, httpResult.JsonStr, httpResult.Exception);
        }
        var voicesResult = JsonHelper.DeserializeObject<VoicesResult>(httpResult.JsonStr);
        if (voicesResult?.data == null)
        {
            Console.WriteLine("Failed to deserialize JSON or data is null.");
        }
        return voicesResult?.data;
    }
    /// <summary>
    /// Three outcomes are possible. A 200 reply whose body status is 200 returns the parsed model.
    /// A non-200 code throws WebServerException. Anything else falls through to the status-0
    /// fallback. This method takes no cancellation token.
    /// </summary>
    public async Task<CreateSpeechModel> PostFavorites(int type, int voiceId)
    {
        var url = TextToSpeechAuthUrl + "/voice/favorites";
        var speechParams = new Dictionary<string, int> {
            {"type", type},
            {"voice_id", voiceId},
        };
        try
        {
            var httpResult = await HttpHelper.HttpPost(url, speechParams, apiToken);
            if (httpResult.Code == 200)
            {
                var createSpeechData = JsonHelper.DeserializeObject<CreateSpeechModel>(httpResult.JsonStr);
                if (createSpeechData?.status == 200)
                {
                    return createSpeechData;
                }
            }
            else
            {
                throw new WebServerException(function, httpResult.Error, url, HttpHelper.PostMethod, httpResult.Code, httpResult.JsonStr, httpResult.Exception);
            }
        }
        catch (Exception httpRequestEx)
        {
            // Only the WebServerException thrown just above escapes. Network or parsing exceptions
            // are swallowed and end in the fallback result.
            if (httpRequestEx is WebServerException)
            {
                throw httpRequestEx;
            }
        }
        // Reached from swallowed exceptions and also from a 200 reply whose body status is not 200
        // or whose body fails to parse. In every one of these cases the caller sees status 0 with
        // this fixed message.
        return new CreateSpeechModel
        {
            status = 0,
            message = "An error occurred while processing the request.",
        };
    }
    /// <summary>
    /// currentIndex is sent as last_index, and type is always sent, including 0. Unlike the lookup
    /// calls above, this method takes no cancellation token.
    /// </summary>
    public async Task<RandomData> GetRandomWordsAsync(string lang, int currentIndex, int type = 0)
    {
        var url = $"{TextToSpeechOpenUrl}/story/keyword?language={lang}&last_index={currentIndex}&type={type}";
        var httpResult = await HttpHelper.HttpGetAsync(url, apiToken);
        if (httpResult.Code != 200)
        {
            if (httpResult.Exception is TaskCanceledException)
                throw httpResult.Exception;
            else
                throw new WebServerException(function, httpResult.Error, url, HttpHelper.GetMethod, httpResult.Code, httpResult.JsonStr, httpResult.Exception);
        }
        var randomResult =
            JsonHelper.DeserializeObject<RandomWordsData>(httpResult.JsonStr);
        if (randomResult?.data == null)
        {
            Console.WriteLine("Failed to deserialize JSON or data is null.");
        }
        return randomResult?.data;
    }
    /// <summary>
    /// Follows the same pattern as GetRandomWordsAsync against the story endpoint. It returns null
    /// data after a console line when the payload is missing.
    /// </summary>
    public async Task<RandomStoryData> GetRandomStoryAsync(string lang, int currentIndex, int type = 0)
    {
        var url = $"{TextToSpeechOpenUrl}/story/random?language={lang}&last_index={currentIndex}&type={type}";

        var httpResult = await HttpHelper.HttpGetAsync(url, apiToken);
        if (httpResult.Code != 200)
        {
            if (httpResult.Exception is TaskCanceledException)
                throw httpResult.Exception;
            else
                throw new WebServerException(function, httpResult.Error, url, HttpHelper.GetMethod, httpResult.Code, httpResult.JsonStr, httpResult.Exception);
        }
        var translationRandom = JsonHelper.DeserializeObject<RandomStoryResult>(httpResult.JsonStr);
        if (translationRandom?.data == null)
        {
            Console.WriteLine("Failed to deserialize JSON or data is null.");
        }
        return translationRandom?.data;
    }
    /// <summary>
    /// Returns only the detected language code, or null when the data or the language is missing.
    /// The error for a failed request includes the posted body.
    /// </summary>
    public async Task<string> PostTranslationLangAsync(string appLang, string contentText, CancellationToken cancellationToken = default)
    {
        var url = $"{TextToSpeechOpenUrl}/language-detection";
        var speechParams = new Dictionary<string, string> {
            { "app_lang",appLang},
            { "content", contentText}
        };
        // The check runs after the dictionary is built but before any request, so null or empty
        // content never reaches the server.
        if (string.IsNullOrEmpty(contentText))
        {
            throw new ArgumentException("content is null");
        }
        var httpResult = await HttpHelper.HttpPost(url, speechParams, apiToken, cancellationToken);
        if (httpResult.Code != 200)
        {
            if (httpResult.Exception is TaskCanceledException)
                throw httpResult.Exception;
            else
                throw new WebServerException(function, httpResult.Error, url, HttpHelper.PostMethod, httpResult.Code, httpResult.JsonStr, httpResult.Exception) { Body = httpResult.RequestBody, };
        }
        var translationLangResult =
            JsonHelper.DeserializeObject<DetectionResponse>(httpResult.JsonStr);
        if (translationLangResult?.data == null)
        {
            Console.WriteLine("Failed to deserialize JSON or data is null.");
        }
        return translationLangResult?.data?.language;
    }
    /// <summary>
    /// Returns a result holding either Answer or StatusMessage. It returns null when the stream
    /// ends without a deciding event. Exceptions are remapped: cancellation and WebServerException
    /// pass through, HTTP and JSON errors become plain Exception, and anything else becomes
    /// ApplicationException.
    /// </summary>
    public async Task<HelpWriteRequestResult> HelpWriteRequest(string prompt, string lang, int type = 0, CancellationToken cancellationToken = default)
    {
        var speechParams = new Dictionary<string, object> {
            {"language",               lang},
            {"prompt",                 prompt},
        };
        // A type of 0 is left out of the body entirely rather than being sent as zero.
        if (type != 0)
        {
            speechParams.Add("type", type);
        }
        var url = TextToSpeechAuthUrl + "/story/intelligent";
        try
        {
            var result = await HttpHelper.HttpPostStream(url, speechParams, apiToken, cancellationToken);
            // A failed status is checked before the stream is read. Both throws below land in the
            // catch blocks, which pass them through unchanged.
            if (result.Code != 200)
            {
                if (result.Exception is TaskCanceledException)
                {
                    throw result.Exception;
                }
                throw new WebServerException(function, result.Error, url, HttpHelper.PostMethod, result.Code, result.JsonStr, result.Exception)
                {
                    Body = result.RequestBody,
                };
            }
            // Disposing the reader also closes the response stream, on every exit path including
            // the early returns inside the loop.
            using (StreamReader reader = new StreamReader(result.Stream))
            {
                string line;
                // Each line is parsed as one complete JSON object, with no SSE prefix stripped. A
                // line that is not valid JSON raises a Newtonsoft JsonException, which is
                // rewrapped below.
                while ((line = await reader.ReadLineAsync()) != null)
                {
                    // ReadLineAsync receives no token, so cancellation is noticed only after a
                    // line arrives or the stream ends.
                    cancellationToken.ThrowIfCancellationRequested();
                    var sseData = JsonConvert.DeserializeObject<SSEResult>(line);
                    // Event codes are compared as strings. For example, a reply of lines with e
                    // "0", "0", then "1" makes two OnCharacterReceived calls and then returns the
                    // answer.
                    switch (sseData.e)
                    {
                        case "0":
                            // The d payload of a chunk event is taken as a plain string and
                            // forwarded as is, with no buffering of earlier chunks.
                            var answerChunk = sseData.d.ToObject<string>();
                            OnCharacterReceived?.Invoke(answerChunk);
                            break;
                        case "1":
                            HelpWriteAnswer answer = sseData.d.ToObject<HelpWriteAnswer>();
                            return new HelpWriteRequestResult
                            {
                                Answer = answer,
                            };
                        case "2":
                            // Event "2" is skipped. Here continue has the same effect as break,
                            // and reading simply moves on to the next line.
                            continue;
                        default:
                            // Any unknown event code ends the request at once. The result carries
                            // the line's status as text and has a null Answer.
                            return new HelpWriteRequestResult
                            {
                                StatusMessage = sseData.status.ToString(),
                            };
                    }
                }
                // Reached only when the stream ends without event "1" or an unknown code, and it
                // throws if cancellation came in after the last line.
                cancellationToken.ThrowIfCancellationRequested();
            }
        }
        catch (HttpRequestException ex)
        {
            // HttpRequestException and JsonException both become a plain Exception with the same
            // fixed message. The cause is kept as InnerException.
            throw new Exception("数据解析错误", ex);
        }
        catch (JsonException ex)
        {
            throw new Exception("数据解析错误", ex);
        }
        catch (OperationCanceledException ex)
        {
            // TaskCanceledException derives from OperationCanceledException, so cancelled requests
            // also pass out here. This catch must stay ahead of the general Exception catch.
            throw ex;
        }
        catch (WebServerException)
        {
            // Placed before the final catch so that server errors keep their type instead of being
            // wrapped in ApplicationException.
            throw;
        }
        catch (Exception ex)
        {
            throw new ApplicationException("发生未知错误", ex);
        }
        // Reached when the stream holds only "0" or "2" events. Callers receive null here, not an
        // empty result.
        Console.WriteLine("未接收到有效的聊天答案消息。");
        return null;
    }



    /// <summary>
    /// Creates a translation task and then polls it until state 1 or -1, returning that reply's
    /// data, status and message. WebServerException propagates to the caller. Other exceptions,
    /// including a null create reply, come back as a status -1 result carrying the exception
    /// message.
    /// </summary>
    public async Task<TranslationMultipleLanguagesResult> ExecuteTranslationProcess(string content, string selectedLang)
    {
        try
        {
            var createTaskData = await CreateTranslationTask(content, selectedLang);
            // When the create reply has no data, only the server's status is passed back, with no
            // message.
            if (createTaskData.data == null)
            {
                return new TranslationMultipleLanguagesResult
                {
                    status = createTaskData.status,
                };
            }
            else if (!string.IsNullOrEmpty(createTaskData.data.task_id))
            {
                TranslationMultipleLanguagesResult translationResultData = null;

                // The loop starts with a null result, so at least one status request is made. A
                // reply that parses to null, or any state other than 1 or -1, keeps the loop
                // going.
                while (translationResultData?.data?.state != 1 && translationResultData?.data?.state != -1)
                {
                    translationResultData = await GetTranslationMultipleLanguagesResult(createTaskData.data.task_id);

                    // States 1 and -1 are copied out the same way. The caller distinguishes
                    // success from failure by data.state.
                    if (translationResultData?.data is { state: 1 })
                    {
                        return new TranslationMultipleLanguagesResult
                        {
                            data = translationResultData?.data,
                            status = translationResultData.status,
                            message = translationResultData.message,
                        };
                    }

                    if (translationResultData?.data is { state: -1 })
                    {
                        return new TranslationMultipleLanguagesResult
                        {
                            data = translationResultData?.data,
                            status = translationResultData.status,
                            message = translationResultData.message,
                        };
                    }
                }
            }
            // Reached when the create reply has data but an empty or null task_id.
            return new TranslationMultipleLanguagesResult
            {
                status = -1,
                message = "Unable to create translation task or the task returned empty results",
            };
        }
        catch (Exception ex)
        {
            Console.WriteLine("Exception occurred during translation\r\n: " + ex.Message);
            // The console line is written for every exception, including the WebServerException
            // that is rethrown.
            if (ex is WebServerException)
            {
                throw ex;
            }
            return new TranslationMultipleLanguagesResult
            {
                status = -1,
                message = "Exception occurred during translation\r\n: " + ex.Message,
            };
        }
    }

    /// <summary>
    /// Returns the whole parsed model, which may be null or have null data, so callers must check
    /// both levels.
    /// </summary>
    private async Task<CreateTaskModel> CreateTranslationTask(string content, string selectedLang)
    {
        var speechParams = new Dictionary<string, string> {
            { "language",selectedLang},
            { "content", content}
        };
        var url = TextToSpeechAuthUrl + "/translations";
        var httpResult = await HttpHelper.HttpPost(url, speechParams, apiToken);
        if (httpResult.Code != 200)
        {
            if (httpResult.Exception is TaskCanceledException)
                throw httpResult.Exception;
            else
                throw new WebServerException(function, httpResult.Error, url, HttpHelper.PostMethod, httpResult.Code, httpResult.JsonStr, httpResult.Exception)
                {
                    Body = httpResult.RequestBody,
                };
        }
        var createTaskData = JsonHelper.DeserializeObject<CreateTaskModel>(httpResult.JsonStr);
        if (createTaskData?.data == null)
        {
            Console.WriteLine("Failed to deserialize JSON or data is null.");
        }
        return createTaskData;
    }

    /// <summary>
    /// The missing-data log fires only when the body status is 200. Any other status is returned
    /// unchanged for the polling loop to handle.
    /// </summary>
    private async Task<TranslationMultipleLanguagesResult> GetTranslationMultipleLanguagesResult(string taskId)
    {
        var url = $"{TextToSpeechAuthUrl}/translations/{taskId}";
        var httpResult = await HttpHelper.HttpGetAsync(url, apiToken);
        if (httpResult.Code != 200)
        {
            if (httpResult.Exception is TaskCanceledException)
                throw httpResult.Exception;
            else
                throw new WebServerException(function, httpResult.Error, url, HttpHelper.GetMethod, httpResult.Code, httpResult.JsonStr, httpResult.Exception);
        }
        var translationResultData = JsonHelper.DeserializeObject<TranslationMultipleLanguagesResult>(httpResult.JsonStr);
        if (translationResultData?.status == 200)
        {
            if (translationResultData?.data == null)
            {
                Console.WriteLine("Failed to deserialize JSON or data is null.");
            }
        }
        return translationResultData;
    }
    /// <summary>
    /// Progress reports 10 before the create request and 30 once a task id exists. It then reports
    /// 50–100 from polling, and finally 100. source "windows" and version 1 are always sent.
    /// </summary>
    public async Task<SpeechResult<SpeechSingleData>> ProcessSpeechTask(string format, double rate, int prohibitedWords, string content,
        string title, string voice, int volume, string lang,
        BackgroundMusic backgroundMusic = null, int truncation = 0, CancellationToken cancellationToken = default)
    {
        var speechParams = new Dictionary<string, object> {
            {"format",                 format},
            {"rate",                 rate},
            {"return_prohibited_words", prohibitedWords},
            {"text",                   content},
            {"title",                  title},
            {"voice",                    voice},
            {"volume",                 volume},
            {"app_lang",               lang},
            {"source",                 "windows"},
            {"version",                1},
        };
        // Background music is attached only when an entry with a non-empty oss_uri is given. Its
        // volume comes from ItemVolume.
        if (backgroundMusic is not null && !string.IsNullOrEmpty(backgroundMusic.oss_uri))
        {
            speechParams.Add("background_music", new BackgroundMusicParams
            {
                Url = backgroundMusic.oss_uri,
                Volume = backgroundMusic.ItemVolume,
            });
        }
        // A truncation of 0 leaves truncation_at out of the body.
        if (truncation != 0)
        {
            speechParams.Add("truncation_at", truncation);
        }
        UpdateProgress(10);
        var speechResultData = await CreateSpeechTaskInternal(speechParams, cancellationToken);
        // With no data there is nothing to poll, so the server's status and message are passed
        // straight back.
        if (speechResultData.data == null)
        {
            return new SpeechResult<SpeechSingleData>
            {
                status = speechResultData.status,
                message = speechResultData.message,
            };
        }
        // An empty task id ends the call without polling. Only prohibited_words from the create
        // reply is passed back, wrapped in a new SpeechSingleData.
        if (speechResultData.data.task_id == "")
        {
            return new SpeechResult<SpeechSingleData>
            {
                status = speechResultData.status,
                message = speechResultData.message,
                data = new SpeechSingleData()
                {
                    prohibited_words = speechResultData.data.prohibited_words,
                },
            };
        }
        UpdateProgress(30);
        var speechResult = await GetSpeechResultInternal(speechResultData.data.task_id, cancellationToken);
        // Set even when the polled task ended in a negative state.
        UpdateProgress(100);
        return speechResult;
    }

    /// <summary>
    /// Single-voice tasks are created by posting to the Auth base address itself. Their status is
    /// then read from that address plus the task id.
    /// </summary>
    private async Task<CreateSpeechModel> CreateSpeechTaskInternal(Dictionary<string, object> speechParams, CancellationToken cancellationToken = default)
    {
        var httpResult = await HttpHelper.HttpPost(TextToSpeechAuthUrl, speechParams, apiToken, cancellationToken);
        if (httpResult.Code != 200)
        {
            if (httpResult.Exception is TaskCanceledException)
                throw httpResult.Exception;
            else
                throw new WebServerException(function, httpResult.Error, TextToSpeechAuthUrl, HttpHelper.PostMethod, httpResult.Code, httpResult.JsonStr, httpResult.Exception)
                {
                    Body = httpResult.RequestBody,
                };
        }
        var createSpeechData = JsonHelper.DeserializeObject<CreateSpeechModel>(httpResult.JsonStr);
        if (createSpeechData?.data == null)
        {
            Console.WriteLine("Failed to deserialize JSON or data is null.");
        }
        return createSpeechData;
    }

    private async Task<SpeechResult<SpeechSingleData>> GetSpeechResultInternal(string taskId, CancellationToken cancellationToken = default)
    {
        // Status URL is the create URL plus the task id; the loop polls every 500 ms until state
        // is 1, or negative for a failed task, which is returned as is, with no upper bound on
        // attempts or time.
        var url = $"{TextToSpeechAuthUrl}/{taskId}";
        SpeechResult<SpeechSingleData> speechResultData = null;

        // The loop ends on state 1 or any negative state. A null result or any other state, such
        // as 0, continues polling.
        while (speechResultData?.data?.state != 1 && !(speechResultData?.data?.state < 0))
        {
            cancellationToken.ThrowIfCancellationRequested();
            var httpResult = await HttpHelper.HttpGetAsync(url, apiToken, cancellationToken);
            if (httpResult.Code != 200)
            {
                if (httpResult.Exception is TaskCanceledException)
                    throw httpResult.Exception;
                else
                    throw new WebServerException(function, httpResult.Error, url, HttpHelper.GetMethod, httpResult.Code, httpResult.JsonStr, httpResult.Exception);
            }
            speechResultData = JsonHelper.DeserializeObject<SpeechResult<SpeechSingleData>>(httpResult.JsonStr);
            if (speechResultData?.data != null)
            {
                // Maps server progress 0–100 onto 50–100. For example, 40 gives 40/100*50 = 20,
                // which becomes 70. Convert.ToInt32 rounds halves to even, so 25 gives 12.5, which
                // rounds to 12, which becomes 62.
                UpdateProgress(Convert.ToInt32(speechResultData.data.progress / 100.0 * 50) + 50);
                Console.WriteLine($"当前状态：{speechResultData.data.state}，进度：{speechResultData.data.progress}%");
            }
            // The wait is skipped only for state 1. A negative state still waits once before the
            // loop exits.
            if (speechResultData?.data?.state != 1)
            {
                await Task.Delay(500);
            }
            // Missing data in a 200 reply ends polling with a WebServerException carrying that
            // reply's body. The exception is raised after the wait above.
            if (speechResultData?.data == null)
            {
                throw new WebServerException(function, httpResult.Error, url, HttpHelper.GetMethod, httpResult.Code, httpResult.JsonStr, httpResult.Exception);
            }
        }
        return speechResultData;
    }

    /// <summary>
    /// The single place where Progress is written, so every progress change raises
    /// ProgressCallBack.
    /// </summary>
    private void UpdateProgress(int newValue)
    {
        Progress = newValue;
    }

    /// <summary>
    /// The app_lang and type values are unescaped, and source is fixed to windows. A missing
    /// payload returns null.
    /// </summary>
    public async Task<EquityData> GetEquityData(string lang, int type = 0)
    {
        var url = $"{TextToSpeechAuthUrl}/equity?" + $"app_lang={lang}&type={type}&source=windows";
        var httpResult = await HttpHelper.HttpGetAsync(url, apiToken);
        if (httpResult.Code != 200)
        {
            if (httpResult.Exception is TaskCanceledException)
                throw httpResult.Exception;
            else
                throw new WebServerException(function, httpResult.Error, url, HttpHelper.GetMethod, httpResult.Code, httpResult.JsonStr, httpResult.Exception);
        }
        var equityDataResult = JsonHelper.DeserializeObject<EquityDataResult>(httpResult.JsonStr);
        if (equityDataResult?.data == null)
        {
            Console.WriteLine("Failed to deserialize JSON or data is null.");
        }
        return equityDataResult?.data;
    }

    /// <summary>
    /// Unlike the other lookups, a missing payload returns an empty list instead of null.
    /// </summary>
    public async Task<List<BackgroundMusic>> GetBackgroundMusicData(string lang)
    {
        var url = TextToSpeechOpenUrl + "/background-musics?" + $"language={lang}";
        var httpResult = await HttpHelper.HttpGetAsync(url, apiToken);
        if (httpResult.Code != 200)
        {
            if (httpResult.Exception is TaskCanceledException)
                throw httpResult.Exception;
            else
                throw new WebServerException(function, httpResult.Error, url, HttpHelper.GetMethod, httpResult.Code, httpResult.JsonStr, httpResult.Exception);
        }
        var backgroundMusicResult = JsonHelper.DeserializeObject<BackgroundMusicResult>(httpResult.JsonStr);
        if (backgroundMusicResult?.data == null)
        {
            Console.WriteLine("Failed to deserialize JSON or data is null.");
            return new List<BackgroundMusic>();
        }
        return backgroundMusicResult.data;
    }

    /// <summary>
    /// Uses the same three-stage flow as ProcessSpeechTask, but prohibited words are always
    /// requested. Progress during polling rises from 30 rather than jumping to 50.
    /// </summary>
    public async Task<SpeechResult<SpeechMultipleData>> MultipleProcessMatchSpeechTask(string applang, string content, CancellationToken cancellationToken = default)
    {
        var speechParams = new Dictionary<string, object> {
            {"app_lang",               applang},
            {"content",                content},
            {"return_prohibited_words", 1},
            {"source",                 "windows"},
            {"version",                1},
        };
        UpdateProgress(10);
        var speechResultData = await CreateMultipleSpeechTaskInternal(speechParams, cancellationToken);
        if (speechResultData.data == null)
        {
            return new SpeechResult<SpeechMultipleData>
            {
                status = speechResultData.status,
                message = speechResultData.message,
            };
        }
        // An empty task id returns the prohibited words without polling, as in the single-voice
        // flow.
        if (speechResultData.data.task_id == "")
        {
            return new SpeechResult<SpeechMultipleData>
            {
                status = speechResultData.status,
                message = speechResultData.message,
                data = new SpeechMultipleData()
                {
                    prohibited_words = speechResultData.data.prohibited_words,
                },
            };
        }
        UpdateProgress(30);
        var speechResult = await GetMultipleMatchSpeechResult(speechResultData.data.task_id, cancellationToken);
        UpdateProgress(100);
        return speechResult;
    }

    /// <summary>
    /// Posts to /multiple. The parsed model is returned even when data is null, so the caller's
    /// data check decides the outcome.
    /// </summary>
    private async Task<CreateSpeechModel> CreateMultipleSpeechTaskInternal(Dictionary<string, object> multipleSpeechParams,
        CancellationToken cancellationToken = default)
    {
        var url = TextToSpeechAuthUrl + "/multiple";
        var httpResult = await HttpHelper.HttpPost(url, multipleSpeechParams, apiToken, cancellationToken);
        if (httpResult.Code != 200)
        {
            if (httpResult.Exception is TaskCanceledException)
                throw httpResult.Exception;
            else
                throw new WebServerException(function, httpResult.Error, url, HttpHelper.PostMethod, httpResult.Code, httpResult.JsonStr, httpResult.Exception)
                {
                    Body = httpResult.RequestBody,
                };
        }
        var createSpeechData = JsonHelper.DeserializeObject<CreateSpeechModel>(httpResult.JsonStr);
        if (createSpeechData?.data == null)
        {
            Console.WriteLine("Failed to deserialize JSON or data is null.");
        }
        return createSpeechData;
    }

    /// <summary>
    /// Polls the status of an existing multi-voice task at /multiple/{taskId}. It shares the
    /// polling loop with SynthesisTask.
    /// </summary>
    public async Task<SpeechResult<SpeechMultipleData>> GetMultipleMatchSpeechResult(string taskId, CancellationToken cancellationToken = default)
    {
        var url = TextToSpeechAuthUrl + "/multiple";
        return await GetMultipleSpeechResult(url, taskId, cancellationToken);
    }

    /// <summary>
    /// Progress starts at 30 and is raised to the server's value whenever that is higher. It then
    /// creeps up 0.5 per poll while under 99. For example, server readings 10, 10, 60 give 30.5,
    /// 31, 60.5. Creep alone stops at 99, and only a server value of 100 goes beyond that.
    /// </summary>
    private async Task<SpeechResult<SpeechMultipleData>> GetMultipleSpeechResult(string url, string taskId, CancellationToken cancellationToken = default)
    {
        url += "/" + taskId;
        SpeechResult<SpeechMultipleData> speechResultData = null;
        var progress = 30.0;
        // Only state 1 ends the loop normally. Negative states return early inside the loop.
        while (speechResultData?.data?.state != 1)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var httpResult = await HttpHelper.HttpGetAsync(url, apiToken, cancellationToken);
            if (httpResult.Code != 200)
            {
                if (httpResult.Exception is TaskCanceledException)
                    throw httpResult.Exception;
                else
                    throw new WebServerException(nameof(GetMultipleSpeechResult), httpResult.Error, url, HttpHelper.GetMethod, httpResult.Code, httpResult.JsonStr, httpResult.Exception);
            }
            speechResultData = JsonHelper.DeserializeObject<SpeechResult<SpeechMultipleData>>(httpResult.JsonStr);
            if (speechResultData?.data == null)
            {
                // Missing data throws at once, before any wait. Errors here carry this method's
                // name rather than the instance label.
                throw new WebServerException(nameof(GetMultipleSpeechResult), httpResult.Error, url, HttpHelper.GetMethod, httpResult.Code, httpResult.JsonStr, httpResult.Exception);
            }
            // A failed task is returned before progress is updated or any delay is taken.
            if (speechResultData.data.state < 0)
            {
                return speechResultData;
            }
            if (speechResultData?.data != null)
            {
                Console.WriteLine($"当前状态：{speechResultData.data.state}，进度：{speechResultData.data.progress}%");
                if (speechResultData.data.progress > progress)
                {
                    progress = speechResultData.data.progress;
                }

                if (progress < 99)
                {
                    progress += 0.5;
                }

                // Rounds half to even, so 30.5 reports 30 and 31.5 reports 32.
                UpdateProgress(Convert.ToInt32(progress));
            }

            if (speechResultData?.data.state != 1)
            {
                await Task.Delay(500);
            }
        }

        return speechResultData;
    }

    /// <summary>
    /// Posts the synthesis object as the request body. It returns the parsed model even when data
    /// is null, logging that case.
    /// </summary>
    public async Task<CreateSpeechModel> Synthesis(Synthesis synthesis, CancellationToken cancellationToken = default)
    {
        var url = TextToSpeechAuthUrl + "/multiple/synthesis";
        var httpResult = await HttpHelper.HttpPost(url, synthesis, apiToken, cancellationToken);
        if (httpResult.Code != 200)
        {
            if (httpResult.Exception is TaskCanceledException)
                throw httpResult.Exception;
            else
                throw new WebServerException(function, httpResult.Error, url, HttpHelper.PostMethod, httpResult.Code, httpResult.JsonStr, httpResult.Exception)
                {
                    Body = httpResult.RequestBody,
                };
        }
        var createSpeechData = JsonHelper.DeserializeObject<CreateSpeechModel>(httpResult.JsonStr);
        if (createSpeechData?.data == null)
        {
            Console.WriteLine("Failed to deserialize JSON or data is null.");
        }
        return createSpeechData;
    }

    /// <summary>
    /// The task is polled at /multiple/synthesis/{task_id}, using the id from the input rather than
    /// from the reply. Progress restarts at 30 inside the poller, and no 10 is reported first.
    /// </summary>
    public async Task<SpeechResult<SpeechMultipleData>> SynthesisTask(SynthesisTask synthesis, CancellationToken cancellationToken = default)
    {
        var task = await Synthesis(synthesis, cancellationToken);
        // Polling goes ahead when the reply has data or when its status is 19983. It returns early
        // only when both conditions fail.
        if (task.status != 19983 && task.data == null)
        {
            return new SpeechResult<SpeechMultipleData>
            {
                status = task.status,
                message = task.message,
            };
        }
        var url = TextToSpeechAuthUrl + "/multiple/synthesis";
        var speechResult = await GetMultipleSpeechResult(url, synthesis.task_id, cancellationToken);
        UpdateProgress(100);
        return speechResult;
    }

    public async Task<HistoryData> GetMultipleHistoryResult(int page, string search)
    {
        // The page size is fixed at 20 and results are ordered by last update; the search text is
        // escaped.
        var url = $"{TextToSpeechAuthUrl}/multiple?" + $"page={page}&per_page=20&order_by=updated_at&search={WebUtility.UrlEncode(search)}";
        var httpResult = await HttpHelper.HttpGetAsync(url, apiToken);
        // Unlike most GET lookups, this checks the body status as well. A status other than 200
        // throws instead of returning null.
        if (httpResult.Code == 200)
        {
            var historyResult = JsonHelper.DeserializeObject<MultiHistoryResult>(httpResult.JsonStr);
            if (historyResult.status == 200)
            {
                return historyResult.data;
            }
            else
            {
                throw new WebServerException(function, "data.status is not 200", url, HttpHelper.GetMethod, httpResult.Code, httpResult.JsonStr, httpResult.Exception);
            }
        }
        else
        {
            if (httpResult.Exception is TaskCanceledException)
                throw httpResult.Exception;
            else
                throw new WebServerException(function, httpResult.Error, url, HttpHelper.GetMethod, httpResult.Code, httpResult.JsonStr, httpResult.Exception);
        }
    }

    /// <summary>
    /// Returns true or throws, never false. The reply is parsed as MultiHistoryResult only to read
    /// its status.
    /// </summary>
    public async Task<bool> DeleteMultiItemHistroy(List<string> taskIds)
    {
        var url = TextToSpeechAuthUrl + "/multiple/batch/delete";
        var requestBody = new
        {
            task_ids = taskIds
        };
        var httpResult = await HttpHelper.HttpPost(url, requestBody, apiToken);
        if (httpResult.Code == 200)
        {
            var deleteResult = JsonHelper.DeserializeObject<MultiHistoryResult>(httpResult.JsonStr);
            if (deleteResult.status == 200)
            {
                return true;
            }
            else
            {
                throw new WebServerException(function, "data.status is not 200", url, HttpHelper.PostMethod, httpResult.Code, httpResult.JsonStr, httpResult.Exception);
            }
        }
        else
        {
            if (httpResult.Exception is TaskCanceledException)
                throw httpResult.Exception;
            else
                throw new WebServerException(function, httpResult.Error, url, HttpHelper.PostMethod, httpResult.Code, httpResult.JsonStr, httpResult.Exception);
        }
    }

    /// <summary>
    /// Sends a PUT whose body holds only the new title. It returns the reply's data when both the
    /// HTTP code and the body status are 200, and throws otherwise.
    /// </summary>
    public async Task<HistoryData> GetUpdateData(string taskid, string title)
    {
        var url = $"{TextToSpeechAuthUrl}/multiple/{taskid}";
        var requestBody = new Dictionary<string, object>
        {
            { "title", title },
        };
        var httpResult = await HttpHelper.HttpPutAsync(url, requestBody, apiToken);
        if (httpResult.Code == 200)
        {
            var updataResult = JsonHelper.DeserializeObject<MultiHistoryResult>(httpResult.JsonStr);
            if (updataResult.status == 200)
            {
                return updataResult.data;
            }
            else
            {
                throw new WebServerException(function, "data.status is not 200", url, HttpHelper.PutMethod, httpResult.Code, httpResult.JsonStr, httpResult.Exception);
            }
        }
        else
        {
            if (httpResult.Exception is TaskCanceledException)
                throw httpResult.Exception;
            else
                throw new WebServerException(function, httpResult.Error, url, HttpHelper.PutMethod, httpResult.Code, httpResult.JsonStr, httpResult.Exception);
        }
    }
}
