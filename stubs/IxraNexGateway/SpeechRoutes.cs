/*
 * Stand-in gateway: the text-to-speech group. Voices, languages, keywords, stories and background
 * music come from small lists of its own. Speech is not synthesised: a finished speech task's file
 * is a silent WAV on this server whose length follows the text.
 */
using System.Collections.Concurrent;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using static IxraNexGateway.Gateway;

namespace IxraNexGateway;

/// <summary>
/// Voice is one entry of the fixed voice list that SpeechRoutes serves and that favourites match by
/// id; favourites are one shared set keyed by voice id, not kept per caller. Single-speaker,
/// translation, multi-speaker and synthesis requests each make a task of their own kind.
/// CreateSpeech refuses text with prohibited words and otherwise keeps the text in the task's
/// values, from which durations, file sizes and word counts are computed. A multi-speaker request
/// takes its language from the text's script and is split into contents and characters before its
/// task is made. Its synthesis is a further task tied to it by task_id, and a finished task's WAV
/// is built afresh on each request to /files/{id}.wav.
/// </summary>
public record Voice(int Id, string Name, string Tag, string Gender, string Category, string Language, int IsFree);

public static class SpeechRoutes
{
    const string Open = "open/ai/audio/speech";
    const string Auth = "ai/audio/speech";
    const string SpeechKind = "speech";
    const string TranslationKind = "speech-translation";
    const string MultipleKind = "speech-multiple";
    const string SynthesisKind = "speech-synthesis";

    public static readonly Dictionary<string, string> Languages = new()
    {
        ["en"] = "English", ["fr"] = "French", ["de"] = "German", ["zh"] = "Chinese", ["ja"] = "Japanese"
    };

    public static readonly List<Voice> Voices = new()
    {
        new(1, "en-US-Ava", "Ava", "female", "Narration", "en", 1),
        new(2, "en-US-Andrew", "Andrew", "male", "News", "en", 1),
        new(3, "en-GB-Ryan", "Ryan", "male", "Narration", "en", 0),
        new(4, "fr-FR-Denise", "Denise", "female", "Narration", "fr", 1),
        new(5, "fr-FR-Henri", "Henri", "male", "News", "fr", 0),
        new(6, "de-DE-Katja", "Katja", "female", "Narration", "de", 1),
        new(7, "zh-CN-Xiaoxiao", "Xiaoxiao", "female", "Narration", "zh", 1),
        new(8, "ja-JP-Nanami", "Nanami", "female", "Narration", "ja", 1),
    };

    public static readonly ConcurrentDictionary<int, bool> Favourites = new();

    static readonly string[] Keywords = { "lighthouse", "winter market", "lost key", "night train", "old garden" };
    static readonly string[] Stories =
    {
        "The lighthouse keeper counted ships until one of them answered his light.",
        "At the winter market a child traded a song for a lantern.",
        "Nobody knew which door the lost key opened, until the house itself was sold.",
    };
    static readonly string[] Prohibited = { "forbidden", "banned" };

    static readonly List<object> Musics = new()
    {
        new { id = 1, title = "Calm piano", url = "", oss_uri = "music/calm-piano.mp3", duration = 120 },
        new { id = 2, title = "Morning walk", url = "", oss_uri = "music/morning-walk.mp3", duration = 95 },
    };

    /// <summary>The language of a text by its script; Latin and anything else counts as English.</summary>
    public static string Detect(string content)
    {
        if (Regex.IsMatch(content, @"[\p{IsHiragana}\p{IsKatakana}]")) return "ja";
        if (Regex.IsMatch(content, @"\p{IsCJKUnifiedIdeographs}")) return "zh";
        if (Regex.IsMatch(content, @"\p{IsHangulSyllables}")) return "ko";
        if (Regex.IsMatch(content, @"\p{IsCyrillic}")) return "ru";
        if (Regex.IsMatch(content, @"\p{IsArabic}")) return "ar";
        return "en";
    }

    public static IResult LanguageList() => Reply(Languages.Select(l => new { code = l.Key, title = l.Value }).ToList());

    /// <summary>The categories of the voices in a language, or of all voices when none is given.</summary>
    public static IResult Categories(string language) =>
        Reply(new { categories = Voices.Where(v => string.IsNullOrEmpty(language) || v.Language == language).Select(v => v.Category).Distinct().ToList() });

    public static object VoiceModel(Voice v) => new
    {
        id = v.Id,
        voice = v.Name,
        voice_tag = v.Tag,
        gender = v.Gender,
        url = "",
        icon = "",
        is_free = v.IsFree,
        favorite = Favourites.ContainsKey(v.Id) ? 1 : 0
    };

    /// <summary>Voices of a category and language, each left out when not given; type 1 lists favourites only.</summary>
    public static object VoiceList(HttpRequest request, string languageKey)
    {
        string category = request.Query["category"], language = request.Query[languageKey];
        var items = Voices.Where(v => (string.IsNullOrEmpty(category) || v.Category == category)
                                      && (string.IsNullOrEmpty(language) || v.Language == language)
                                      && (request.Query("type", 0) != 1 || Favourites.ContainsKey(v.Id)));
        return new { items = items.Select(VoiceModel).ToList(), language };
    }

    public static IResult PostFavourite(JsonObject input)
    {
        var id = input.Number("voice_id");
        if (Voices.All(v => v.Id != id)) return NotFound();
        if (input.Number("type") == 1) Favourites[id] = true;
        else Favourites.TryRemove(id, out _);
        return Reply(new { task_id = "", estimated_time = 0, prohibited_words = new List<string>() });
    }

    public static int Milliseconds(string text) => Math.Max(500, text.Length * 50);

    static int Seconds(string text) => (int)Math.Ceiling(Milliseconds(text) / 1000.0);

    /// <summary>Size in bytes of the WAV that Wave makes: a 44-byte header and 8 samples a millisecond.</summary>
    static int WaveSize(string text) => 44 + Milliseconds(text) * 8;

    /// <summary>A silent 8 kHz, 8-bit mono WAV as long as the text would take to speak.</summary>
    static byte[] Wave(string text)
    {
        var samples = WaveSize(text) - 44;
        using var stream = new MemoryStream();
        using var writer = new BinaryWriter(stream, Encoding.ASCII);
        writer.Write(Encoding.ASCII.GetBytes("RIFF"));
        writer.Write(36 + samples);
        writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
        writer.Write(16);
        writer.Write((short)1);
        writer.Write((short)1);
        writer.Write(8000);
        writer.Write(8000);
        writer.Write((short)1);
        writer.Write((short)8);
        writer.Write(Encoding.ASCII.GetBytes("data"));
        writer.Write(samples);
        writer.Write(Enumerable.Repeat((byte)0x80, samples).ToArray());
        writer.Flush();
        return stream.ToArray();
    }

    public static string FileUrl(HttpRequest request, GatewayTask t) => $"{request.Scheme}://{request.Host}/files/{t.TaskId}.wav";

    static List<string> ProhibitedIn(string text) =>
        Prohibited.Where(w => Regex.IsMatch(text, $@"\b{w}\b", RegexOptions.IgnoreCase)).ToList();

    /// <summary>
    /// Creates a speech task, or refuses text with prohibited words by an empty task id. Blank text
    /// makes a task that fails.
    /// </summary>
    static IResult CreateSpeech(string kind, JsonObject input, string text)
    {
        var words = ProhibitedIn(text);
        if (words.Count > 0)
        {
            return Results.Json(new { status = 200, message = "Prohibited words", data = new { task_id = "", estimated_time = 0, prohibited_words = words }, prohibited_words = words }, JsonOptions);
        }
        var task = TaskStore.Create(kind, input, text.Trim() == "" ? "text is empty" : null);
        task.Values["text"] = text;
        return Reply(new { task_id = task.TaskId, estimated_time = Milliseconds(text) / 1000, prohibited_words = words });
    }

    static object SpeechModel(HttpRequest request, GatewayTask t) => new
    {
        task_id = t.TaskId,
        title = t.Input.Text("title"),
        file = t.Done ? FileUrl(request, t) : "",
        file_extension = "wav",
        file_size = t.Done ? WaveSize(t.Values["text"]) : 0,
        duration = Seconds(t.Values["text"]),
        state = t.State,
        progress = t.Progress,
        created_at = t.CreatedAt,
        processed_at = t.CreatedAt,
        completed_at = t.Done ? t.UpdatedAt : 0,
        prohibited_words = new List<string>()
    };

    /// <summary>Splits "Name: line" dialogue into contents and the characters that speak them.</summary>
    static (List<JsonObject> contents, List<JsonObject> characters) Split(string content, string language)
    {
        var voices = Voices.Where(v => v.Language == language).DefaultIfEmpty(Voices[0]).ToList();
        var contents = new List<JsonObject>();
        var characters = new List<JsonObject>();
        foreach (var line in content.Split('\n').Select(l => l.Trim()).Where(l => l != ""))
        {
            var match = Regex.Match(line, @"^([^:：]{1,20})[:：]\s*(.+)$");
            var name = match.Success ? match.Groups[1].Value.Trim() : "Narrator";
            var character = characters.FirstOrDefault(c => c.Text("character") == name);
            if (character == null)
            {
                character = new JsonObject
                {
                    ["break"] = 0, ["character"] = name, ["language"] = language, ["rate"] = 1.0, ["role"] = "", ["style"] = "",
                    ["voice"] = voices[characters.Count % voices.Count].Name, ["volume"] = 50
                };
                characters.Add(character);
            }
            contents.Add(new JsonObject
            {
                ["character"] = name, ["content"] = match.Success ? match.Groups[2].Value : line, ["rate"] = 0,
                ["voice"] = character.Text("voice"), ["volume"] = 50
            });
        }
        return (contents, characters);
    }

    /// <summary>The entry after the caller's last_index, wrapping round to the first.</summary>
    static int NextIndex(HttpRequest request, int count) => (request.Query("last_index", -1) + 1) % count;

    static string Title(GatewayTask t) => t.Value("title", () => t.Input.Text("content").Split('\n')[0].Trim());

    static object MultipleModel(HttpRequest request, GatewayTask t)
    {
        var input = t.Input;
        return new
        {
            task_id = t.Kind == SynthesisKind ? input.Text("task_id") : t.TaskId,
            file = t.Done && t.Kind == SynthesisKind ? FileUrl(request, t) : "",
            duration = Seconds(t.Values["text"]),
            state = t.State,
            progress = t.Progress,
            created_at = t.CreatedAt,
            prohibited_words = new List<string>(),
            contents = input["contents"],
            characters = input["characters"],
            background_music = input["background_music"],
            language = input.Text("language") == "" ? input.Text("app_lang") : input.Text("language")
        };
    }

    static object HistoryItem(HttpRequest request, GatewayTask t)
    {
        var synthesis = TaskStore.All(SynthesisKind).FirstOrDefault(s => s.Input.Text("task_id") == t.TaskId);
        var text = t.Values["text"];
        return new
        {
            id = t.Number,
            task_id = t.TaskId,
            title = Title(t),
            summary = text.Length > 40 ? text[..40] : text,
            state = t.State,
            progress = t.Progress,
            url = synthesis?.Done == true ? FileUrl(request, synthesis) : "",
            duration = Seconds(text),
            word_count = text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Length,
            created_at = t.CreatedAt,
            updated_at = t.UpdatedAt
        };
    }

    static object History(HttpRequest request, List<GatewayTask> tasks, int page, int perPage) =>
        new { items = Page(tasks, page, perPage).Select(t => HistoryItem(request, t)).ToList(), total_count = tasks.Count, page, per_page = perPage };

    public static void Map(RouteGroupBuilder api, WebApplication app)
    {
        app.MapGet("/files/{id}.wav", (string id) =>
        {
            var task = TaskStore.Get(id);
            return task is { Done: true } && task.Values.ContainsKey("text") ? Results.File(Wave(task.Values["text"]), "audio/wav") : Results.NotFound();
        });
        api.MapGet(Open + "/voice/languages", LanguageList);
        api.MapGet(Open + "/voice/categories", Categories);
        api.MapGet(Auth + "/voices", (HttpRequest request) => Reply(VoiceList(request, "text_language")));
        api.MapPost(Auth + "/voice/favorites", async (HttpRequest request) => PostFavourite(await Body(request)));
        api.MapGet(Open + "/story/keyword", (HttpRequest request) =>
        {
            var index = NextIndex(request, Keywords.Length);
            return Reply(new { index, keyword = Keywords[index] });
        });
        api.MapGet(Open + "/story/random", (HttpRequest request) =>
        {
            var index = NextIndex(request, Stories.Length);
            return Reply(new { index, story = Stories[index] });
        });
        api.MapPost(Open + "/language-detection", async (HttpRequest request) => Reply(new { language = Detect((await Body(request)).Text("content")) }));
        api.MapPost(Auth + "/story/intelligent", async (HttpRequest request) =>
        {
            var input = await Body(request);
            var prompt = input.Text("prompt");
            var text = $"Once upon a time there was {prompt}. Every day brought something new, and {prompt} met it with courage.";
            var words = text.Split(' ').Length;
            return Stream(text, new
            {
                conversation_id = Guid.NewGuid().ToString("N"), state = 1, task_id = Guid.NewGuid().ToString("N"), text,
                usage_completion_tokens = words, usage_prompt_tokens = prompt.Split(' ').Length, usage_total_tokens = words + prompt.Split(' ').Length
            });
        });
        api.MapPost(Auth + "/translations", async (HttpRequest request) =>
        {
            var input = await Body(request);
            var task = TaskStore.Create(TranslationKind, input, input.Text("content") == "" || input.Text("language") == "" ? "nothing to translate" : null);
            return Reply(new { task_id = task.TaskId });
        });
        api.MapGet(Auth + "/translations/{id}", (string id) => TaskStore.Poll(TranslationKind, id, t => new
        {
            task_id = t.TaskId, state = t.State, progress = t.Progress, language = t.Input.Text("language"),
            content = t.Done ? $"[{t.Input.Text("language")}] {t.Input.Text("content")}" : ""
        }));
        api.MapPost(Auth, async (HttpRequest request) =>
        {
            var input = await Body(request);
            return CreateSpeech(SpeechKind, input, input.Text("text"));
        });
        api.MapGet(Auth + "/{id}", (string id, HttpRequest request) => TaskStore.Poll(SpeechKind, id, t => SpeechModel(request, t)));
        api.MapGet(Auth + "/equity", () => Reply(new
        {
            equity = new { limit = 100000, used = TaskStore.All(SpeechKind).Sum(t => t.Values["text"].Length), price = 1, limit_word_count = 5000 }
        }));
        api.MapGet(Open + "/background-musics", () => Reply(Musics));
        api.MapPost(Auth + "/multiple", async (HttpRequest request) =>
        {
            var input = await Body(request);
            var content = input.Text("content");
            var language = Detect(content);
            var (contents, characters) = Split(content, language);
            input["language"] = language;
            input["contents"] = new JsonArray(contents.ToArray<JsonNode>());
            input["characters"] = new JsonArray(characters.ToArray<JsonNode>());
            return CreateSpeech(MultipleKind, input, content);
        });
        api.MapGet(Auth + "/multiple/{id}", (string id, HttpRequest request) => TaskStore.Poll(MultipleKind, id, t => MultipleModel(request, t)));
        api.MapPost(Auth + "/multiple/synthesis", async (HttpRequest request) =>
        {
            var input = await Body(request);
            var multiple = TaskStore.Find(MultipleKind, input.Text("task_id"));
            if (multiple == null) return NotFound();
            if (input.ContainsKey("title")) multiple.Set("title", input.Text("title"));
            var text = string.Join("\n", (input["contents"] as JsonArray ?? new JsonArray()).Select(c => (c as JsonObject)?.Text("content")));
            return CreateSpeech(SynthesisKind, input, text);
        });
        api.MapGet(Auth + "/multiple/synthesis/{id}", (string id, HttpRequest request) =>
        {
            var synthesis = TaskStore.All(SynthesisKind).FirstOrDefault(s => s.Input.Text("task_id") == id);
            return synthesis == null ? NotFound() : TaskStore.Poll(SynthesisKind, synthesis.TaskId, t => MultipleModel(request, t));
        });
        api.MapGet(Auth + "/multiple", (HttpRequest request) =>
        {
            string search = request.Query["search"];
            var tasks = TaskStore.All(MultipleKind).Where(t => string.IsNullOrEmpty(search) || Title(t).Contains(search, StringComparison.OrdinalIgnoreCase)).ToList();
            return Reply(History(request, tasks, request.Query("page", 1), request.Query("per_page", 20)));
        });
        api.MapPost(Auth + "/multiple/batch/delete", (HttpRequest request) => TaskStore.BatchDelete(MultipleKind, request, null));
        api.MapPut(Auth + "/multiple/{id}", async (string id, HttpRequest request) =>
        {
            var task = TaskStore.Find(MultipleKind, id);
            if (task == null) return NotFound();
            task.Set("title", (await Body(request)).Text("title"));
            return Reply(History(request, new List<GatewayTask> { task }, 1, 1));
        });
    }
}
