/*
 * Stand-in gateway: the video translation group. A subtitle translation is a task whose subtitles
 * are computed from the caller's title and languages; a target language outside the stand-in's list
 * fails it at the translation step. Exports end in a silent WAV as long as the translated text.
 */
using System.Text.Json.Nodes;
using static IxraNexGateway.Gateway;

namespace IxraNexGateway;

/// <summary>
/// Maps the translation routes onto the given route group, and keeps each translation, export and
/// subtitle retranslation as a task of its own kind in TaskStore. A translation's record is rebuilt
/// on every read from its input, state and progress, then overlaid with the fields that the PUT
/// routes stored through Change, so an edit shows only for keys the record already has.
/// CreateTranslation picks the fail step up front: an empty uniqid fails at recognition and an
/// unlisted target language fails at translation, and Step reports that stored step once the state
/// is negative. Only the subtitles GET, the export GET and the translate GET advance a task, taking
/// two polls to go from 0 to 50 to 100, while the plain GET by id, the list and the progress route
/// leave it unchanged. An export copies the translated text when it is created and fails unless its
/// translation was already done.
/// </summary>
public static class VideoTranslationRoutes
{
    const string Translations = "ai/av/translations";
    const string Kind = "video";
    const string ExportKind = "video-export";
    const string SubtitleKind = "video-subtitle";
    const int RecognitionStep = 1, TranslationStep = 2, ExportStep = 4;
    const int Lines = 2, LineMilliseconds = 3000;

    static string Target(GatewayTask t) => t.Input.Text("translation_lang");

    static JsonArray Subtitles(GatewayTask t, bool translated)
    {
        var origin = t.Input.Text("origin_lang");
        return new JsonArray(Enumerable.Range(0, Lines).Select(i => (JsonNode)new JsonObject
        {
            ["start"] = i * LineMilliseconds,
            ["end"] = i * LineMilliseconds + LineMilliseconds - 500,
            ["volume"] = 50,
            ["rate"] = 1.0,
            ["text"] = (translated ? $"[{Target(t)}] " : "") + $"{t.Input.Text("title")}, line {i + 1}.",
            ["speaker"] = "1",
            ["voice"] = t.Input.Text("voice"),
            ["language_local_code"] = translated ? Target(t) : origin,
            ["uuid"] = $"{t.TaskId}-{i}"
        }).ToArray());
    }

    static int Step(GatewayTask t) => t.State < 0 ? int.Parse(t.Values["fail_step"]) : t.Done ? TranslationStep : RecognitionStep;

    static JsonObject Record(GatewayTask t) => t.WithChanges(new JsonObject
    {
        ["version"] = 1,
        ["task_id"] = t.TaskId,
        ["uniqid"] = t.Input.Text("uniqid"),
        ["output_uniqid"] = t.Done ? $"{t.Input.Text("uniqid")}-{Target(t)}" : "",
        ["speaker_identification"] = t.Input.Number("speaker_identification"),
        ["subtitle_changed"] = 0,
        ["subtitle_type"] = t.Input.Number("subtitle_type"),
        ["audio_type"] = t.Input.Number("audio_type"),
        ["state"] = t.State,
        ["progress"] = t.Progress,
        ["origin_lang"] = t.Input.Text("origin_lang"),
        ["origin_subtitles"] = t.Progress > 0 ? Subtitles(t, false) : new JsonArray(),
        ["translation_lang"] = Target(t),
        ["translation_subtitles"] = t.Done ? Subtitles(t, true) : new JsonArray(),
        ["speakers"] = new JsonArray(new JsonObject
        {
            ["speaker"] = "1", ["voice"] = t.Input.Text("voice"), ["language_local_code"] = Target(t), ["title"] = "Speaker 1", ["volume"] = 50
        }),
        ["subtitle_styles"] = new JsonObject { ["font_size"] = 16, ["font_color"] = "#FFFFFF", ["vertical_position"] = 0.9 },
        ["voice"] = t.Input.Text("voice"),
        ["speech_rate"] = 1.0,
        ["volume"] = 50,
        ["title"] = t.Input.Text("title"),
        ["sample_audio_url"] = "",
        ["audio_url"] = "",
        ["bgm_url"] = "",
        ["output_vod_url"] = "",
        ["vod_url"] = "",
        ["duration"] = Lines * LineMilliseconds / 1000,
        ["step"] = Step(t),
        ["mp_task_id"] = "",
        ["cover_url"] = ""
    });

    static object ListItem((GatewayTask t, JsonObject record) entry)
    {
        var (t, record) = entry;
        return new
        {
            version = 1, speaker_identification = record.Number("speaker_identification"), type = 1, task_id = t.TaskId,
            title = record.Text("title"), step = Step(t), progress = t.Progress, state = t.State, cover_url = record.Text("cover_url"),
            uniqid = record.Text("uniqid"), duration = record.Number("duration"), size = 0, created_at = t.CreatedAt
        };
    }

    static object Result(GatewayTask t, string result, int step) => new { task_id = t.TaskId, state = t.State, progress = t.Progress, result = t.Done ? result : "", step };

    static string TranslatedText(GatewayTask t) =>
        string.Join("\n", ((Record(t)["translation_subtitles"] as JsonArray) ?? new JsonArray()).Select(s => (s as JsonObject)?.Text("text")));

    static GatewayTask CreateTranslation(JsonObject input)
    {
        var failStep = input.Text("uniqid") == "" ? RecognitionStep : !SpeechRoutes.Languages.ContainsKey(input.Text("translation_lang")) ? TranslationStep : 0;
        var task = TaskStore.Create(Kind, input, failStep == 0 ? null : "cannot translate");
        task.Values["fail_step"] = failStep.ToString();
        return task;
    }

    static async Task<IResult> Update(string id, HttpRequest request, Action<GatewayTask, JsonObject> apply)
    {
        var task = TaskStore.Find(Kind, id);
        if (task == null) return NotFound();
        apply(task, await Body(request));
        return Reply(null);
    }

    public static void Map(RouteGroupBuilder api)
    {
        api.MapGet("open/" + Translations + "/voice/languages", SpeechRoutes.LanguageList);
        api.MapGet("open/" + Translations + "/voice/categories", SpeechRoutes.Categories);
        api.MapGet(Translations + "/voices", (HttpRequest request) => Reply(SpeechRoutes.VoiceList(request, "language")));
        api.MapPost(Translations + "/subtitles", async (HttpRequest request) => Reply(new { task_id = CreateTranslation(await Body(request)).TaskId }));
        api.MapGet(Translations + "/subtitles/{id}", (string id) => TaskStore.Poll(Kind, id, Record));
        api.MapGet(Translations + "/{id}", (string id) => TaskStore.Find(Kind, id) is { } task ? Reply(Record(task)) : NotFound());
        api.MapGet(Translations, (HttpRequest request) =>
        {
            string keyWords = request.Query["key_words"];
            var records = TaskStore.All(Kind).Select(t => (t, record: Record(t)))
                .Where(r => string.IsNullOrEmpty(keyWords) || r.record.Text("title").Contains(keyWords, StringComparison.OrdinalIgnoreCase)).ToList();
            return Reply(new { total_count = records.Count, items = Page(records, request.Query("page", 1), request.Query("per_page", 20)).Select(ListItem).ToList() });
        });
        api.MapGet(Translations + "/{id}/refs", (string id) =>
            TaskStore.Find(Kind, id) is { } task ? Reply(new { total_count = TaskStore.All(ExportKind).Count(e => e.Input.Text("task_id") == task.TaskId) }) : NotFound());
        api.MapGet(Translations + "/equity", (HttpRequest request) =>
        {
            string taskId = request.Query["task_id"];
            var task = string.IsNullOrEmpty(taskId) ? null : TaskStore.Find(Kind, taskId);
            if (!string.IsNullOrEmpty(taskId) && task == null) return NotFound();
            var rate = request.Query("speaker_identification", 0) == 1 ? 2 : 1;
            var price = task == null ? rate : rate * (int)Math.Ceiling(Record(task).Number("duration") / 60.0);
            var exports = TaskStore.All(ExportKind).Count();
            return Reply(new
            {
                merge_equity = new { limit = 100, used = exports, price = 1, limit_duration = 3600 },
                translation_equity = new { limit = 100, used = TaskStore.All(Kind).Count(), price, limit_duration = 3600 },
                copy_writing_translation_equity = new { limit = 50, used = TaskStore.All(SubtitleKind).Count() },
                copy_writing_speech_equity = new { limit = 50, used = exports, free_sample_audio_quantity = 3 },
                merge_audio_equity = new { limit = 100, used = exports, price = 1 }
            });
        });
        api.MapPost(Translations + "/export", async (HttpRequest request) =>
        {
            var input = await Body(request);
            var record = TaskStore.Find(Kind, input.Text("task_id"));
            if (record == null) return NotFound();
            var export = TaskStore.Create(ExportKind, input, record.Done ? null : "the translation is not done");
            export.Values["text"] = TranslatedText(record);
            return Reply(new { task_id = export.TaskId });
        });
        api.MapGet(Translations + "/export/{id}", (string id, HttpRequest request) => TaskStore.Poll(ExportKind, id, t => Result(t, SpeechRoutes.FileUrl(request, t), ExportStep)));
        api.MapPost(Translations + "/subtitles/translate", async (HttpRequest request) =>
        {
            var input = await Body(request);
            var record = TaskStore.Find(Kind, input.Text("task_id"));
            if (record == null) return NotFound();
            var task = TaskStore.Create(SubtitleKind, input, input.Text("subtitle") == "" ? "subtitle is empty" : null);
            task.Values["language"] = Target(record);
            return Reply(new { task_id = task.TaskId });
        });
        api.MapGet(Translations + "/subtitles/translate/{id}", (string id) => TaskStore.Poll(SubtitleKind, id, t =>
            Result(t, $"[{t.Values["language"]}] {t.Input.Text("subtitle")}", TranslationStep)));
        api.MapGet(Translations + "/task_id/progress", (string task_ids) =>
        {
            var tasks = task_ids.Split(',').Select(id => TaskStore.Find(Kind, id)).Where(t => t != null).ToList();
            return Reply(new { total_count = tasks.Count, items = tasks.Select(t => Result(t, "", Step(t))).ToList() });
        });
        api.MapPost(Translations + "/retry", async (HttpRequest request) =>
        {
            var record = TaskStore.Find(Kind, (await Body(request)).Text("task_id"));
            return record == null ? NotFound() : Reply(new { task_id = CreateTranslation((JsonObject)record.Input.DeepClone()).TaskId });
        });
        api.MapDelete(Translations + "/{id}", (string id) => TaskStore.Remove(TaskStore.Find(Kind, id)) ? Reply(null) : NotFound());
        api.MapPost(Translations + "/batch/delete", (HttpRequest request) => TaskStore.BatchDelete(Kind, request, null));
        api.MapPut(Translations + "/voices/{id}/settings", (string id, HttpRequest request) => Update(id, request, (task, body) =>
        {
            foreach (var (key, value) in body) task.Change(key, value);
        }));
        api.MapPut(Translations + "/subtitles/{id}", (string id, HttpRequest request) => Update(id, request, (task, body) =>
        {
            foreach (var (key, value) in body) task.Change(key, value);
            task.Change("subtitle_changed", 1);
        }));
        api.MapPut(Translations + "/subtitles/{id}/styles", (string id, HttpRequest request) => Update(id, request, (task, body) =>
            task.Change("subtitle_styles", body["subtitle_styles"] ?? body)));
        api.MapPut(Translations + "/{id}", (string id, HttpRequest request) => Update(id, request, (task, body) =>
        {
            foreach (var (key, value) in body) task.Change(key == "task_name" ? "title" : key, value);
        }));
        api.MapPut("videos/{uniqid}", async (string uniqid, HttpRequest request) =>
        {
            var tasks = TaskStore.All(Kind).Where(t => t.Input.Text("uniqid") == uniqid).ToList();
            if (tasks.Count == 0) return NotFound();
            var body = await Body(request);
            tasks.ForEach(t => t.Change("cover_url", body["cover_url"] ?? body["cover"]));
            return Reply(null);
        });
    }
}
