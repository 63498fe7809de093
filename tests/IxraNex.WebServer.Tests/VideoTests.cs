/*
 * Exercises ChatVideoProcess and the static VideoTranslateServer calls against the shared gateway,
 * chaining ids from translations, messages and exports into later calls. Translate gives every
 * translation test the same source language and voice, so each test only varies the clip id, title
 * and target. One test points GoConfig.cnDomain at a second gateway and restores it in a finally
 * block, which is why the assembly turns off test parallelization. Records and quota live on a
 * gateway shared across the collection, so assertions either filter by their own ids or titles or
 * use lower bounds.
 */
using IxraNex.WebServer.Exceptions;
using IxraNex.WebServer.Model;
using IxraNexGateway;
using Xunit;
using static IxraNex.WebServer.Tests.GatewayFixture;

namespace IxraNex.WebServer.Tests;

[Collection("gateway")]
public class VideoTests
{
    /// <summary>
    /// Builds an anonymous request object: source "en", voice fr-FR-Denise and speaker
    /// identification on are fixed; target defaults to "fr" and progress may be null.
    /// </summary>
    private static Task<VideoTranslateData> Translate(string uniqid, string title, string target = "fr", Action<int> progress = null)
    {
        var parameters = new { uniqid, title, origin_lang = "en", translation_lang = target, voice = "fr-FR-Denise", speaker_identification = 1 };
        return VideoTranslateServer.StartTranslate(parameters, Token, progress);
    }

    [Fact]
    public async Task Chat_video_conversation_runs_from_creation_to_deletion()
    {
        var chat = new ChatVideoProcess("test", Token);
        var progress = new List<int>();
        var pieces = new List<string>();
        chat.ProgressCallBack += progress.Add;
        chat.OnCharacterReceived = pieces.Add;

        var created = await chat.ProcessConversationTask("video-7", "Product demo");
        var id = created.conversation_id;
        var listed = (await chat.GetAllDatas()).Single(i => i.conversation_id == id);
        var message = await chat.SendRequest(id, "en", "What is shown?", 0);
        var streamed = string.Concat(pieces);
        // A retry passes the message id rather than the conversation id, with empty text, and is
        // expected to give back the same message and answer.
        var retried = await chat.SendRequest(message.message_id, "en", "", 0, isRetry: true);
        var history = await chat.GetChatHistoryReuest(id);
        Assert.True(await chat.DeleteMessage(message.message_id));
        var afterDelete = await chat.GetChatHistoryReuest(id);
        Assert.True(await chat.UpdateTitle(id, "Demo, renamed"));
        var renamed = (await chat.GetAllDatas()).Single(i => i.conversation_id == id);
        Assert.True(await chat.DeleteItem(id));

        // The whole sequence is compared, including the repeated 30 and 100, so a missing or extra
        // progress report from either call fails the test.
        Assert.Equal(new[] { 10, 30, 30, 75, 100, 100 }, progress);
        Assert.Equal("Spoken content of Product demo, from video video-7.", created.content_text);
        Assert.Equal(created.content_text, listed.meta_list[0].polishing_text);
        Assert.Equal(message.answer.text, streamed);
        Assert.Contains("What is shown?", message.answer.text);
        Assert.Equal((message.message_id, message.answer.text), (retried.message_id, retried.answer.text));
        Assert.Equal(message.message_id, Assert.Single(history.data.item.messages).message_id);
        Assert.Empty(afterDelete.data.item.messages);
        // listed was captured before the rename, so it still holds the original title.
        Assert.Equal(("Demo, renamed", "Product demo"), (renamed.title, listed.title));
        Assert.DoesNotContain(await chat.GetAllDatas(), i => i.conversation_id == id);
    }

    [Fact]
    public async Task Video_translation_catalogue_progress_records_and_quota()
    {
        var languages = await VideoTranslateServer.GetVideoTranslateLangs("en", Token);
        var types = await VideoTranslateServer.GetTranslationSoundTypesAsync("fr", "en", Token);
        // This overload takes a ready-made query string rather than separate arguments.
        var voices = await VideoTranslateServer.GetVoicesAsync("category=Narration&language=fr", Token);
        var progress = new List<int>();

        // Only this translation reports progress, so the list holds exactly its 50 and 100.
        var translated = await Translate("clip-1", "Travel vlog", progress: progress.Add);
        var other = await Translate("clip-2", "Travel vlog, part two");
        var read = await VideoTranslateServer.GetVideoTranslateResult(translated.task_id, Token);
        // The lower-case search matches both titles; the newer record, clip-2, is listed first.
        var records = await VideoTranslateServer.GetTranslateRecords(Token, 1, "travel vlog");
        var states = await VideoTranslateServer.GetTranslateProgressTaskResult(new List<string> { translated.task_id, other.task_id }, Token);
        var quota = await VideoTranslateServer.GetVideoTranslateEquity(1, Token);
        var taskQuota = await VideoTranslateServer.GetVideoTranslateEquity(translated.task_id, 1, Token);
        // An unknown task id makes the task-specific quota call fail with code 404.
        var unknownQuota = await Assert.ThrowsAsync<WebServerException>(() => VideoTranslateServer.GetVideoTranslateEquity("missing", 1, Token));

        Assert.Contains(languages, l => l.Code == "fr" && l.ToString() == "French");
        Assert.Equal(new[] { "Narration", "News" }, types.categories);
        Assert.Equal("fr-FR-Denise", Assert.Single(voices.items).voice);
        Assert.Equal(new[] { 50, 100 }, progress);
        Assert.Equal(new[] { "[fr] Travel vlog, line 1.", "[fr] Travel vlog, line 2." }, read.translation_subtitles.Select(s => s.text));
        Assert.Equal(new[] { "Travel vlog, line 1.", "Travel vlog, line 2." }, read.origin_subtitles.Select(s => s.text));
        Assert.Equal(new[] { other.task_id, translated.task_id }, records.items.Select(r => r.TaskId));
        Assert.Equal(new[] { 1, 1 }, states.items.Select(s => s.state));
        Assert.Equal((2, 2, 404), (quota.translation_equity.price, taskQuota.translation_equity.price, unknownQuota.Code));
        // A lower bound only, since other tests on the same gateway may already have started
        // translations.
        Assert.True(quota.translation_equity.used >= 2);
    }

    [Fact]
    public async Task Exports_retry_and_single_subtitle_translation_run_to_their_results()
    {
        var record = await Translate("clip-3", "Cooking show");
        var id = record.task_id;

        // These calls are started without awaiting so they run concurrently; all are awaited
        // together before any result is checked.
        var partial = VideoTranslateServer.StartToCreateParialAudio(id, Token);
        var full = VideoTranslateServer.StartToCreateFullAudio(id, Token);
        var refreshId = await VideoTranslateServer.CreateRefreshRecordTask(new { task_id = id, output_type = 2 }, Token);
        var refreshed = VideoTranslateServer.GetVideoTranslateAudioTaskResult(refreshId, Token);
        var retryId = await VideoTranslateServer.CreateTranslateRetryTask(id, Token);
        var retried = VideoTranslateServer.GetVideoTranslateSubtitleTaskResult(retryId, Token);
        var single = VideoTranslateServer.TranslateSingleSubtitle(id, "See you soon.", Token);
        await Task.WhenAll(partial, full, refreshed, retried, single);

        Assert.All(new[] { await partial, await full, await refreshed }, export =>
        {
            Assert.Equal(1, export.state);
            Assert.EndsWith($"/files/{export.task_id}.wav", export.result);
        });
        // Read only after all five tasks have finished, so every export and the retry are already
        // done when the count of 3 is checked.
        Assert.Equal(3, await VideoTranslateServer.GetRecordAssociationResult(id, Token));
        Assert.Equal(record.translation_subtitles.Select(s => s.text), (await retried).translation_subtitles.Select(s => s.text));
        Assert.Equal("[fr] See you soon.", (await single).result);
    }

    [Fact]
    public async Task A_single_subtitle_poll_gives_up_when_the_gateway_is_gone()
    {
        var record = await Translate("clip-8", "Short clip");
        // Saved so the finally block can point the library back at the fixture's gateway.
        var domain = GoConfig.cnDomain;
        var gateway = Gateway.Create(new[] { "--urls", "http://127.0.0.1:0" });
        await gateway.StartAsync();
        try
        {
            GoConfig.cnDomain = gateway.Urls.First() + Gateway.PathBase + "/{0}";
            AIAudioToTextProcess.InitArea(true);
            // Completed by the first progress report, which proves the poll has reached the second
            // gateway; WhenAny also returns if the call ends first.
            var polled = new TaskCompletionSource();
            var single = VideoTranslateServer.TranslateSingleSubtitle(record.task_id, "Bye.", Token, _ => polled.TrySetResult());
            await Task.WhenAny(polled.Task, single);
            // Stopping the gateway mid-poll must make the call fail with code -1 within a minute
            // rather than poll forever.
            await gateway.DisposeAsync();

            var error = await Assert.ThrowsAsync<WebServerException>(() => single.WaitAsync(TimeSpan.FromMinutes(1)));
            Assert.Equal(-1, error.Code);
        }
        finally
        {
            // Restoring the domain and re-running InitArea keeps later tests talking to the
            // fixture's gateway.
            GoConfig.cnDomain = domain;
            AIAudioToTextProcess.InitArea(true);
        }
    }

    [Fact]
    public async Task Updates_are_seen_in_later_reads_and_records_are_deleted()
    {
        var record = await Translate("clip-4", "Garden tour");
        var id = record.task_id;
        var subtitles = record.translation_subtitles;
        // The subtitle object from the first result is edited in place and sent back whole; the
        // later read shows subtitle_changed set to 1.
        subtitles[0].text = "Bienvenue au jardin.";

        Assert.True(await VideoTranslateServer.UpdateVoiceToServer(id, new { voice = "fr-FR-Henri", speech_rate = 1.2 }, Token));
        Assert.True(await VideoTranslateServer.UpdateSubtitlesToServer(id, new { translation_subtitles = subtitles }, Token));
        Assert.True(await VideoTranslateServer.UpdateSubtitleStyleToServer(id, new { font_size = 24.0, font_color = "#FFFF00" }, Token));
        Assert.True(await VideoTranslateServer.UpdateTranslateAudioTypeToServer(id, new { audio_type = 2 }, Token));
        Assert.True(await VideoTranslateServer.UpdateTranslateNameToServer(id, "Garden tour, edited", Token));
        // The cover update is keyed by the clip's uniqid, not by the translation task id.
        Assert.True(await VideoTranslateServer.UpdateAudioCoverr("clip-4", new { cover_url = "covers/clip-4.png" }, Token));
        // Favouriting voice 6 makes it the single German favourite returned by the type=1 listing.
        Assert.True(await VideoTranslateServer.UpdateVoicefavoritesToServer(6, Token));
        var favourites = await VideoTranslateServer.GetVoicesAsync("type=1&language=de", Token);
        var read = await VideoTranslateServer.GetVideoTranslateResult(id, Token);
        var listed = (await VideoTranslateServer.GetTranslateRecords(Token, 1, "garden tour, edited")).items.Single();
        // The retry creates a copy with its own id, so deletion is checked both singly and as a
        // list.
        var copyId = await VideoTranslateServer.CreateTranslateRetryTask(id, Token);
        Assert.True(await VideoTranslateServer.DeleteRecord(id, 1, Token));
        Assert.True(await VideoTranslateServer.DeleteRecords(new List<string> { copyId }, 1, Token));

        Assert.Equal(("fr-FR-Henri", 1.2), (read.voice, read.speech_rate));
        Assert.Equal(("Bienvenue au jardin.", 1), (read.translation_subtitles[0].text, read.subtitle_changed));
        Assert.Equal((24.0, "#FFFF00"), (read.subtitle_styles.font_size, read.subtitle_styles.font_color));
        Assert.Equal((2, "Garden tour, edited"), (read.audio_type, read.title));
        Assert.Equal("de-DE-Katja", Assert.Single(favourites.items).voice);
        Assert.Equal("covers/clip-4.png", listed.CoverUrl);
        // "garden tour" matches both the renamed original and its copy, so an empty result shows
        // both deletes took effect.
        Assert.Empty((await VideoTranslateServer.GetTranslateRecords(Token, 1, "garden tour")).items);
    }

    [Fact]
    public async Task Translation_failures_and_empty_progress_queries()
    {
        // An unsupported target language fails with gateway error code "2".
        var error = await Assert.ThrowsAsync<WebServerException>(() => Translate("clip-5", "Unknown target", "xx"));
        var noToken = await Assert.ThrowsAsync<WebServerException>(() => VideoTranslateServer.StartTranslate(new { uniqid = "clip-6" }, ""));

        Assert.Equal("2", error.ErrorCode);
        Assert.Equal((401, VideoTranslateServer.VideoTranslateSubtitleUrl), (noToken.Code, noToken.Url));
        // An empty id list gives null rather than an empty result.
        Assert.Null(await VideoTranslateServer.GetTranslateProgressTaskResult(new List<string>(), Token));
    }
}
