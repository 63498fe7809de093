/*
 * Drives the audio-to-text client classes against the gateway that the shared fixture provides. It
 * checks the exact texts the gateway builds from a task's title, file id and language, and the
 * errors it raises. Most tests first transcribe through the Transcribe helper and then pass the
 * returned task_id to later calls, on the same process or on a chat or history process. Tests in
 * the "gateway" collection run one at a time, which matters because one test rewrites the static
 * GoConfig domain before restoring it.
 */
using IxraNex.WebServer.Exceptions;
using IxraNex.WebServer.Model;
using Xunit;
using static IxraNex.WebServer.Tests.GatewayFixture;

namespace IxraNex.WebServer.Tests;

[Collection("gateway")]
public class AudioToTextTests
{
    /// <summary>
    /// Fixes the second argument at 60, so tests vary only the process and the file id. The default
    /// "file-1" is non-empty, whereas the failure test passes "" to make transcription fail.
    /// </summary>
    private static Task<AudioToTextResult.AudioToTextItem> Transcribe(AIAudioToTextProcess process, string uniqId = "file-1")
    {
        return process.AiAudioToText(uniqId, 60);
    }

    [Fact]
    public async Task Transcription_comes_from_the_input_and_reports_progress()
    {
        var process = new AIAudioToTextProcess("test", "Weekly meeting", Token, "en");
        var progress = new List<int>();
        // Values are appended in the order they are reported, so First and Last below are the
        // first and last reports.
        process.ProgressCallBack += progress.Add;

        var item = await Transcribe(process, "meeting.mp3");

        Assert.Equal(1, item.state);
        Assert.Equal("Transcript of Weekly meeting, recognised from meeting.mp3 in en.", item.content);
        // The expected sequence starts at 1, reaches 33 or more, and ends at 66 when the
        // transcription call returns, not at 100.
        Assert.Equal(1, progress.First());
        Assert.Contains(progress, p => p >= 33);
        Assert.Equal(66, progress.Last());
    }

    [Fact]
    public async Task Task_detail_and_summary_follow_the_transcript()
    {
        // The language argument is left out here, unlike the first test.
        var process = new AIAudioToTextProcess("test", "Budget review", Token);
        var item = await Transcribe(process);

        var detail = await process.GetConversationDataTask(item.task_id);
        var summary = await process.AiTextSummary(item.task_id, 60);

        Assert.Equal(1, detail.state);
        Assert.Equal(item.content, detail.content);
        // The summary is the transcript prefixed with "Summary of <title>: ", so for this title it
        // begins "Summary of Budget review: Transcript of Budget review".
        Assert.Equal("Summary of Budget review: " + item.content, summary.summary);
    }

    [Fact]
    public async Task Streamed_answer_pieces_join_to_the_answer()
    {
        var process = new AIAudioToTextProcess("test", "Design talk", Token);
        var pieces = new List<string>();
        process.OnSummaryCharacterReceived = pieces.Add;
        var item = await Transcribe(process);

        var answer = await process.AiTextSummaryQAQ(item.task_id);

        // More than one piece shows the answer arrived in parts. Joining them with no separator
        // must give the answer text exactly.
        Assert.True(pieces.Count > 1);
        Assert.Equal(answer.answer.text, string.Concat(pieces));
        Assert.Contains(item.content, answer.text);
    }

    [Fact]
    public async Task Translation_is_made_once_and_read_again()
    {
        var process = new AIAudioToTextProcess("test", "Lecture", Token);
        var item = await Transcribe(process);

        var created = await process.AiTranslation(item.task_id, "fr", 1);
        // With hasTranslated: true the call must return the same content as the one that created
        // the translation.
        var again = await process.AiTranslation(item.task_id, "fr", 1, hasTranslated: true);
        var detail = await process.GetConversationDataTask(item.task_id);

        Assert.Equal("[fr] " + item.content, created.content);
        Assert.Equal(created.content, again.content);
        Assert.Equal("fr", detail.translation_languages);
    }

    [Fact]
    public async Task Hot_questions_come_from_the_transcript()
    {
        var process = new AIAudioToTextProcess("test", "Roadmap", Token);
        var item = await Transcribe(process);

        var questions = await process.GetQuestionResult(item.task_id);

        Assert.Equal(1, questions.state);
        Assert.Contains("What is Roadmap about?", questions.questions);
    }

    [Fact]
    public async Task Saved_edits_are_seen_in_later_reads()
    {
        var process = new AIAudioToTextProcess("test", "Interview", Token);
        var item = await Transcribe(process);
        // Creates the "de" translation with the 0 that the update and GetTranslationResult below
        // address by the same language and number.
        await process.AiTranslation(item.task_id, "de", 0);

        Assert.True(await process.UpdateTaskAsync(item.task_id, "Bearbeitet", "de", 0, "Kurz"));
        Assert.True(await process.OriginalUpdateTaskAsync(item.task_id, "Interview, edited", "Edited text"));

        var translation = await process.GetTranslationResult(item.task_id, "de", 0);
        var detail = await process.GetConversationDataTask(item.task_id);
        // Comparing tuples checks both edited fields in one assertion.
        Assert.Equal(("Bearbeitet", "Kurz"), (translation.content, translation.summary));
        Assert.Equal(("Interview, edited", "Edited text"), (detail.title, detail.content));
    }

    [Fact]
    public async Task Chats_about_a_transcript_stream_list_and_delete()
    {
        var item = await Transcribe(new AIAudioToTextProcess("test", "Standup", Token));
        // The chat process is bound to the transcript's task_id.
        var chats = new AIAudioToTextChatsProcess("test", item.task_id, "0", "en", Token);
        var pieces = new List<string>();
        chats.OnCharacterReceived = pieces.Add;

        var answer = await chats.SendRequest("Who spoke?", item.task_id, "en");
        var history = await chats.ConversationHistoryRequest(item.task_id, 1);
        // Assert.Single fails unless the one question left exactly one message, and returns that
        // message for the checks below.
        var message = Assert.Single(history.data.messages);
        Assert.True(await chats.DeleteChatHistory(Token, message.message_id));
        var after = await chats.ConversationHistoryRequest(item.task_id, 1);

        Assert.Equal(answer.text, string.Concat(pieces));
        Assert.Equal(("Who spoke?", answer.text), (message.prompt, message.answer.text));
        Assert.Equal(item.content, Assert.Single(message.answer.ItemSources).text);
        Assert.Empty(after.data.messages);
    }

    [Fact]
    public async Task History_lists_by_search_renames_and_deletes()
    {
        // The two records are created in order, and the search result expects the later one,
        // second, to come first.
        var first = await Transcribe(new AIAudioToTextProcess("test", "Archive alpha", Token));
        var second = await Transcribe(new AIAudioToTextProcess("test", "Archive beta", Token));
        var history = new AllHistoryRequestProcess("test");

        var found = await history.AllHistoryRequest(Token, "archive", 1);
        // Expects no match, so the whole text, including the ampersand and what follows it, must
        // count as the search term.
        var ampersand = await history.AllHistoryRequest(Token, "archive & co", 1);
        var renamed = await history.GetUpdateData(first.task_id, "Archive gamma", Token);
        // The first record is deleted by its id and the second through DeleteSpeechToTextRecords
        // by task_id, so the final search finds neither.
        Assert.True(await history.DeleteHistory(Token, first.id));
        Assert.True(await history.DeleteSpeechToTextRecords(new List<string> { second.task_id }, 1, Token));
        var left = await history.AllHistoryRequest(Token, "archive", 1);

        Assert.Equal(new[] { second.task_id, first.task_id }, found.items.Select(i => i.task_id));
        Assert.Empty(ampersand.items);
        Assert.Equal("Archive gamma", renamed.data.items[0].title);
        Assert.Empty(left.items);
    }

    [Fact]
    public async Task Quota_is_read()
    {
        var equity = await AudioToTextEquityServer.GetAudioToTextEquity("test", Token, "en");

        Assert.Equal((2, 600, 600), (equity.Price, equity.Limit, equity.base_duration));
    }

    [Fact]
    public void A_later_InitArea_moves_the_endpoints_to_the_new_domain()
    {
        // Both values are saved so the finally block can restore the domain and the last assertion
        // can check that the URL was rebuilt.
        var domain = GoConfig.cnDomain;
        var before = GoConfig.AudioRecognitionUrl;
        try
        {
            // The path is put in place of {0}: "ai/audio/recognition/automatic/documents" gives
            // the expected AudioRecognitionUrl below.
            GoConfig.cnDomain = "http://127.0.0.2:1/app/ixranex/v2/{0}";
            AIAudioToTextProcess.InitArea(true);

            Assert.Equal("http://127.0.0.2:1/app/ixranex/v2/ai/audio/recognition/automatic/documents", GoConfig.AudioRecognitionUrl);
            Assert.StartsWith("http://127.0.0.2:1/", GoConfig.ChatVideoUrl);
        }
        finally
        {
            GoConfig.cnDomain = domain;
            // Re-running InitArea after restoring the domain gives later tests the original
            // endpoints back.
            AIAudioToTextProcess.InitArea(true);
        }
        Assert.Equal(before, GoConfig.AudioRecognitionUrl);
    }

    [Fact]
    public async Task Failures_are_reported_as_web_server_exceptions()
    {
        // An empty token must give a 401 that carries the URL, the method and, as Function, the
        // first constructor argument "transcribe".
        var noToken = await Assert.ThrowsAsync<WebServerException>(() => new AIAudioToTextProcess("transcribe", "t", "").AiAudioToText("file-1", 1));
        var unknown = await Assert.ThrowsAsync<WebServerException>(() => new AIAudioToTextProcess("detail", "t", Token).GetConversationDataTask("missing"));
        var failed = await Assert.ThrowsAsync<WebServerException>(() => Transcribe(new AIAudioToTextProcess("test", "No file", Token), ""));
        // WaitAsync caps the poll at one minute, so a poll that never ended would fail the test
        // instead of hanging it.
        var lostTask = await Assert.ThrowsAsync<WebServerException>(() => new AIAudioToTextProcess("poll", "t", Token).GetTaskResult("missing", 1).WaitAsync(TimeSpan.FromMinutes(1)));
        var lostSummary = await Assert.ThrowsAsync<WebServerException>(() => new AIAudioToTextProcess("summary", "t", Token).AiTextSummary("missing", 1));

        Assert.Equal((401, GoConfig.AudioRecognitionUrl, "POST", "transcribe"), (noToken.Code, noToken.Url, noToken.Method, noToken.Function));
        Assert.Equal(404, unknown.Code);
        // A failed transcription reports its error code as the string "-1".
        Assert.Equal("-1", failed.ErrorCode);
        Assert.Equal((404, 404), (lostTask.Code, lostSummary.Code));
    }

    [Fact]
    public async Task Concurrent_calls_each_send_their_own_token()
    {
        // Two thousand concurrent calls alternate between a valid and an empty token. Each call
        // yields true only when its outcome matches its own token: success for the valid one, 401
        // for the empty one. A token showing up on another call makes some result false, and any
        // other exception fails Task.WhenAll.
        var calls = Enumerable.Range(0, 2000).Select(i => Task.Run(async () =>
        {
            var token = i % 2 == 0 ? Token : "";
            try
            {
                await AudioToTextEquityServer.GetAudioToTextEquity("test", token, "en");
                return token != "";
            }
            catch (WebServerException e) when (e.Code == 401)
            {
                return token == "";
            }
        }));

        Assert.All(await Task.WhenAll(calls), Assert.True);
    }

    [Fact]
    public async Task A_cancelled_token_stops_the_translation_poll()
    {
        var process = new AIAudioToTextProcess("test", "Cancelled", Token);

        // The token is cancelled before the call, so the poll must end with
        // OperationCanceledException or a subtype, which ThrowsAnyAsync also accepts.
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => process.GetTranslationResult("any", "fr", 0, new CancellationToken(true)));
    }
}
