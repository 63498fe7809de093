/*
 * Stand-in gateway: the audio-to-text group. There is no audio here, so a transcript is computed
 * from what the caller sent (title, uniqid, language), and summaries, translations, questions and
 * chat answers from that transcript.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using static IxraNexGateway.Gateway;

namespace IxraNexGateway;

/// <summary>
/// Registers the audio document endpoints on the route group. A document, each of its translations
/// and its question set are tasks of three kinds. The translations and question set are tied to the
/// document by the task_id copied into their input, and a translation is found by that id together
/// with its language. Texts in replies are built from the document's title and content values,
/// which a PUT can overwrite. Chat messages are kept in the document's Messages list, locked around
/// each read or change.
/// </summary>
public static class AudioRoutes
{
    const string Documents = "ai/audio/recognition/automatic/documents";
    const string Kind = "audio";
    const string TranslationKind = "audio-translation";
    const string QuestionsKind = "audio-questions";

    static string Title(GatewayTask t) => t.Value("title", () => t.Input.Text("title"));

    static string Content(GatewayTask t) => t.Value("content", () =>
    {
        var language = t.Input.Text("language");
        return $"Transcript of {Title(t)}, recognised from {t.Input.Text("uniqid")}" + (language == "" ? "." : $" in {language}.");
    });

    static string Summary(GatewayTask t) => $"Summary of {Title(t)}: {Content(t)}";

    static List<string> Questions(GatewayTask t) => new() { $"What is {Title(t)} about?", $"What are the key points of {Title(t)}?" };

    static List<string> Languages(GatewayTask t) =>
        TaskStore.All(TranslationKind).Where(x => x.Input.Text("task_id") == t.TaskId).Select(x => x.Input.Text("language")).Reverse().ToList();

    static object Item(GatewayTask t)
    {
        var content = t.Done ? Content(t) : "";
        var languages = Languages(t);
        return new
        {
            id = t.Number,
            task_id = t.TaskId,
            source_type = 0,
            title = Title(t),
            cover = "",
            duration = 0,
            content,
            source_language = t.Input.Text("language"),
            translation_languages = string.Join(",", languages),
            state = t.State,
            progress = t.Progress,
            error = t.State < 0 ? t.Failure : "",
            retry_times = 0,
            created_at = t.CreatedAt,
            updated_at = t.UpdatedAt,
            truncation_at = t.Input.Number("truncation_at"),
            url = "",
            polish_text = content,
            paragraph = content,
            summary = t.Done ? Summary(t) : "",
            result = t.Done ? JsonSerializer.Serialize(new[] { new { speaker = 1, text = content } }) : "",
            translation = new { languages, selected_language = languages.LastOrDefault() ?? "", selected_type = 0 }
        };
    }

    static object List(IEnumerable<GatewayTask> tasks, int page, int perPage)
    {
        var all = tasks.ToList();
        return new { items = Page(all, page, perPage).Select(Item).ToList(), count = all.Count, page, per_page = perPage };
    }

    static GatewayTask Translation(GatewayTask t, string language) =>
        TaskStore.All(TranslationKind).FirstOrDefault(x => x.Input.Text("task_id") == t.TaskId && x.Input.Text("language") == language);

    static object TranslationModel(GatewayTask parent, GatewayTask t)
    {
        var language = t.Input.Text("language");
        var content = t.Done ? t.Value("content", () => $"[{language}] {Content(parent)}") : "";
        var summary = t.Done ? t.Value("summary", () => $"[{language}] {Summary(parent)}") : "";
        return new
        {
            language,
            content,
            summary,
            bilingual_content = t.Done ? Content(parent) + "\n" + content : "",
            bilingual_summary = t.Done ? Summary(parent) + "\n" + summary : "",
            state = t.State,
            progress = t.Progress,
            questions = t.Done ? Questions(parent) : null
        };
    }

    static object Answer(GatewayTask t, ChatMessage message) => new
    {
        answer = message.AnswerModel,
        text = message.Answer,
        conversation_id = t.TaskId,
        prompt = message.Prompt,
        state = 1,
        task_id = t.TaskId
    };

    public static void Map(RouteGroupBuilder api)
    {
        api.MapPost(Documents, async (HttpRequest request) =>
        {
            var input = await Body(request);
            var task = TaskStore.Create(Kind, input, input.Text("uniqid") == "" ? "uniqid is empty" : null);
            return Reply(new { task_id = task.TaskId });
        });
        api.MapGet(Documents, (HttpRequest request) =>
        {
            string ids = request.Query["task_ids"];
            if (!string.IsNullOrEmpty(ids))
            {
                var tasks = ids.Split(',').Select(id => TaskStore.Find(Kind, id)).ToList();
                if (tasks.Contains(null)) return NotFound();
                tasks.ForEach(t => t.Advance());
                return Reply(List(tasks, 1, tasks.Count));
            }
            string search = request.Query["search"];
            var found = TaskStore.All(Kind).Where(t => string.IsNullOrEmpty(search) || Title(t).Contains(search, StringComparison.OrdinalIgnoreCase));
            return Reply(List(found, request.Query("page", 1), request.Query("per_page", 20)));
        });
        api.MapGet(Documents + "/{id}", (string id) => TaskStore.Poll(Kind, id, Item));
        api.MapPut(Documents + "/{id}", async (string id, HttpRequest request) =>
        {
            var task = TaskStore.Find(Kind, id);
            if (task == null) return NotFound();
            var input = await Body(request);
            foreach (var key in new[] { "title", "content" }.Where(input.ContainsKey))
            {
                task.Set(key, input.Text(key));
            }
            return Reply(List(new[] { task }, 1, 1));
        });
        api.MapDelete(Documents + "/{id}", (string id) => TaskStore.Remove(TaskStore.Find(Kind, id)) ? Reply(null) : NotFound());
        api.MapPost(Documents + "/batch/delete", (HttpRequest request) => TaskStore.BatchDelete(Kind, request, new { task_id = "" }));
        api.MapPost("ai/audio/recognition/automatic/qaq", async (HttpRequest request) =>
        {
            var task = TaskStore.Find(Kind, (await Body(request)).Text("task_id"));
            if (task == null) return NotFound();
            var text = $"The key points of {Title(task)}: {Content(task)}";
            return Stream(text, Answer(task, new ChatMessage { Prompt = "", Source = Content(task), Answer = text }));
        });
        api.MapPost(Documents + "/{id}/translations", async (string id, HttpRequest request) =>
        {
            var task = TaskStore.Find(Kind, id);
            if (task == null) return NotFound();
            var input = await Body(request);
            input["task_id"] = task.TaskId;
            var translation = TaskStore.Create(TranslationKind, input, input.Text("language") == "" ? "language is empty" : null);
            return Reply(new { task_id = translation.TaskId });
        });
        api.MapGet(Documents + "/{id}/translations", (string id, string language) =>
        {
            var task = TaskStore.Find(Kind, id);
            var translation = task == null ? null : Translation(task, language);
            if (translation == null) return NotFound();
            translation.Advance();
            return Reply(TranslationModel(task, translation));
        });
        api.MapPut(Documents + "/{id}/translations", async (string id, HttpRequest request) =>
        {
            var input = await Body(request);
            var task = TaskStore.Find(Kind, id);
            var translation = task == null ? null : Translation(task, input.Text("language"));
            if (translation == null) return NotFound();
            translation.Set("content", input.Text("content"));
            translation.Set("summary", input.Text("summary"));
            return Reply(null);
        });
        api.MapPost(Documents + "/{id}/questions", (string id) =>
        {
            var task = TaskStore.Find(Kind, id);
            if (task == null) return NotFound();
            var questions = TaskStore.All(QuestionsKind).FirstOrDefault(q => q.Input.Text("task_id") == task.TaskId)
                ?? TaskStore.Create(QuestionsKind, new JsonObject { ["task_id"] = task.TaskId });
            return Reply(new { task_id = questions.TaskId });
        });
        api.MapGet(Documents + "/{id}/questions", (string id) =>
        {
            var questions = TaskStore.Find(QuestionsKind, id);
            if (questions == null) return NotFound();
            questions.Advance();
            var task = TaskStore.Find(Kind, questions.Input.Text("task_id"));
            return Reply(new { task_id = questions.TaskId, state = questions.State, progress = questions.Progress, step = (object)null, questions = questions.Done && task != null ? Questions(task) : null });
        });
        api.MapPost(Documents + "/{id}/chats", async (string id, HttpRequest request) =>
        {
            var task = TaskStore.Find(Kind, id);
            if (task == null) return NotFound();
            var prompt = (await Body(request)).Text("prompt");
            var message = new ChatMessage { Prompt = prompt, Source = Content(task), Answer = $"On \"{prompt}\": {Content(task)}" };
            lock (task.Messages) task.Messages.Add(message);
            return Stream(message.Answer, Answer(task, message));
        });
        api.MapGet(Documents + "/{id}/chats", (string id, HttpRequest request) =>
        {
            var task = TaskStore.Find(Kind, id);
            if (task == null) return NotFound();
            lock (task.Messages)
            {
                var messages = Page(task.Messages, request.Query("page", 1), request.Query("per_page", 20));
                return Reply(new { task_id = task.TaskId, total = task.Messages.Count, messages = messages.Select(m => m.ToModel(task.TaskId)).ToList() });
            }
        });
        api.MapDelete(Documents + "/{id}/chats/{messageId}", (string id, string messageId) =>
        {
            var task = TaskStore.Find(Kind, id);
            if (task == null) return NotFound();
            lock (task.Messages)
            {
                return task.Messages.RemoveAll(m => m.MessageId == messageId) > 0 ? Reply(null) : NotFound();
            }
        });
        api.MapGet("ai/audio/recognition/automatic/equity", () =>
            Reply(new { equity = new { price = 2, limit = 600, used = TaskStore.All(Kind).Count(), limit_duration = 7200, base_duration = 600 } }));
    }
}
