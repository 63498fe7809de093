/*
 * Exercises AITextToAudioProcess end to end against the gateway the shared "gateway" collection
 * fixture starts, asserting on the typed results the library parses. xUnit builds a new
 * TextToSpeechTests instance for each test, so the callbacks each test attaches to the speech
 * field never carry over into another test. Each test chains several library calls, feeding ids or
 * items from one result into the next.
 */
using System.Collections.ObjectModel;
using IxraNex.WebServer.Exceptions;
using IxraNex.WebServer.Helper;
using IxraNex.WebServer.Model.AITextToVoice;
using Xunit;
using static IxraNex.WebServer.Tests.GatewayFixture;

namespace IxraNex.WebServer.Tests;

[Collection("gateway")]
public class TextToSpeechTests
{
    /// <summary>
    /// The first constructor argument comes back as WebServerException.Function when a call fails,
    /// as the 401 test below checks with "favourite".
    /// </summary>
    private readonly AITextToAudioProcess speech = new("test", Token);

    [Fact]
    public async Task Catalogue_lists_languages_voices_favourites_music_and_quota()
    {
        var languages = await speech.GetTranslationLanguagesAsync("en");
        var categories = await speech.GetTranslationSoundTypesAsync("fr", "en");
        // The search text carries '#' and '&', so a single matching voice shows the text reached
        // the gateway as one value rather than being cut or split as query syntax.
        var voices = await speech.GetVoicesAsync("News", "en", "fr", "Bonjour #1 & co");
        var voice = Assert.Single(voices.items);
        var posted = await speech.PostFavorites(1, voice.id);
        // Empty category and search with type 1 lists favourites, so the single item here is the
        // voice favourited just above, with favorite set to 1.
        var favourites = await speech.GetVoicesAsync("", "en", "fr", "", type: 1);
        var music = await speech.GetBackgroundMusicData("en");
        var equity = await speech.GetEquityData("en");

        Assert.Contains(languages, l => l.language_name == "fr" && l.language_tag == "French");
        Assert.Equal(new[] { "Narration", "News" }, categories.categories);
        Assert.Equal("fr-FR-Henri", voice.voice);
        Assert.Equal(200, posted.status);
        Assert.Equal(1, Assert.Single(favourites.items).favorite);
        Assert.All(music, m => Assert.NotEmpty(m.oss_uri));
        Assert.Equal(5000, equity.equity.limit_word_count);
    }

    [Fact]
    public async Task Writing_helpers_move_on_detect_and_stream()
    {
        var pieces = new List<string>();
        // Collects every streamed chunk so the concatenation can be compared with the final answer
        // text below.
        speech.OnCharacterReceived = pieces.Add;

        var keyword = await speech.GetRandomWordsAsync("en", 0);
        var story = await speech.GetRandomStoryAsync("en", 2);
        var chinese = await speech.PostTranslationLangAsync("en", "你好，世界");
        var written = await speech.HelpWriteRequest("a brave fox", "en");

        // The index passed is the current one and the result moves on: keyword index 0 yields
        // entry 1, while story index 2 comes back as 0.
        Assert.Equal((1, "winter market"), (keyword.index, keyword.keyword));
        Assert.Equal(0, story.index);
        Assert.Equal("zh", chinese);
        // Empty text is rejected with ArgumentException instead of returning a language code.
        await Assert.ThrowsAsync<ArgumentException>(() => speech.PostTranslationLangAsync("en", ""));
        Assert.Contains("a brave fox", written.Answer.text);
        Assert.Equal(written.Answer.text, string.Concat(pieces));
    }

    [Fact]
    public async Task Writing_help_can_be_cancelled_while_it_streams()
    {
        using var cancel = new CancellationTokenSource();
        // Cancels on the very first streamed chunk; ThrowsAnyAsync also accepts
        // TaskCanceledException, which derives from OperationCanceledException.
        speech.OnCharacterReceived = _ => cancel.Cancel();

        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => speech.HelpWriteRequest("a brave fox", "en", cancellationToken: cancel.Token));
    }

    [Fact]
    public async Task Text_translation_runs_to_its_result()
    {
        var result = await speech.ExecuteTranslationProcess("Good morning", "de");

        Assert.Equal((200, 1), (result.status, result.data.state));
        Assert.Equal("[de] Good morning", result.data.content);
    }

    [Fact]
    public async Task Single_voice_speech_downloads_a_file_or_returns_prohibited_words()
    {
        var progress = new List<int>();
        // Progress values are recorded only so the last one reported can be checked as 100.
        speech.ProgressCallBack += progress.Add;

        var result = await speech.ProcessSpeechTask("wav", 1.0, 1, "A short line to read aloud.", "Line", "en-US-Ava", 50, "en");
        // The downloaded stream is copied into memory to compare its length with file_size and to
        // read the "RIFF" header that WAV files start with.
        using var file = await HttpHelper.Download(result.data.file);
        var bytes = new MemoryStream();
        await file.CopyToAsync(bytes);
        var finalProgress = progress.Last();
        // A prohibited word stops the task before it is created: no task_id, and the offending
        // words are listed.
        var refused = await speech.ProcessSpeechTask("wav", 1.0, 1, "This word is forbidden here.", "Bad", "en-US-Ava", 50, "en");
        // WaitAsync bounds the wait so a task that never settles fails the test instead of hanging
        // it; whitespace-only text ends in state -1.
        var blank = await speech.ProcessSpeechTask("wav", 1.0, 1, " ", "Blank", "en-US-Ava", 50, "en").WaitAsync(TimeSpan.FromMinutes(1));

        Assert.Equal(100, finalProgress);
        Assert.Equal(1, result.data.state);
        Assert.Equal(result.data.file_size, bytes.Length);
        Assert.Equal("RIFF", System.Text.Encoding.ASCII.GetString(bytes.ToArray(), 0, 4));
        Assert.Null(refused.data.task_id);
        Assert.Equal(new[] { "forbidden" }, refused.data.prohibited_words);
        Assert.Equal(-1, blank.data.state);
    }

    [Fact]
    public async Task Multi_voice_speech_is_matched_synthesised_listed_renamed_and_deleted()
    {
        // Each "Name: text" line becomes one content item, while characters are listed once each
        // in order of first appearance: Alice, Bob.
        var matched = await speech.MultipleProcessMatchSpeechTask("en", "Alice: Hello there.\nBob: Hi, Alice.\nAlice: Shall we go?");
        var taskId = matched.data.task_id;
        var synthesis = new Synthesis
        {
            app_lang = "en",
            format = "wav",
            task_id = taskId,
            characters = new ObservableCollection<CharacterItem>(matched.data.characters),
            contents = new ObservableCollection<ContentItem>(matched.data.contents),
        };

        var synthesised = await speech.SynthesisTask(new SynthesisTask(synthesis));
        var listed = await speech.GetMultipleHistoryResult(1, "");
        var renamed = await speech.GetUpdateData(taskId, "Dialogue");
        // Deleting by task id is confirmed by a second history read that no longer contains that
        // id.
        Assert.True(await speech.DeleteMultiItemHistroy(new List<string> { taskId }));
        var left = await speech.GetMultipleHistoryResult(1, "");

        Assert.Equal(new[] { "Alice", "Bob", "Alice" }, matched.data.contents.Select(c => c.character));
        Assert.Equal(new[] { "Alice", "Bob" }, matched.data.characters.Select(c => c.Character));
        Assert.Equal((taskId, 1), (synthesised.data.task_id, synthesised.data.state));
        Assert.NotEmpty(synthesised.data.file);
        Assert.Equal(synthesised.data.file, listed.items.Single(i => i.task_id == taskId).url);
        Assert.Equal("Dialogue", renamed.items[0].title);
        Assert.DoesNotContain(left.items, i => i.task_id == taskId);
    }

    [Fact]
    public async Task An_authorised_call_without_a_token_is_refused()
    {
        // With an empty token, both the plain POST and the streaming call surface as
        // WebServerException carrying the HTTP status 401.
        var error = await Assert.ThrowsAsync<WebServerException>(() => new AITextToAudioProcess("favourite", "").PostFavorites(1, 1));
        var writing = await Assert.ThrowsAsync<WebServerException>(() => new AITextToAudioProcess("write", "").HelpWriteRequest("a brave fox", "en"));

        Assert.Equal((401, "POST", "favourite"), (error.Code, error.Method, error.Function));
        Assert.Equal(401, writing.Code);
    }
}
