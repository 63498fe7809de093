/*
 * Stand-in gateway: the chat video group. A conversation made from a video's uniqid and title is a
 * task; its text is computed from that input, and messages get answers computed from the prompt.
 */
using System.Text.Json.Nodes;
using static IxraNexGateway.Gateway;

namespace IxraNexGateway;

/// <summary>
/// Registers the chat video endpoints, where each conversation is a task whose messages are kept in
/// its Messages list, locked around every read or change. A message is found by scanning each
/// conversation's list in turn. A message post that names a message_id rewrites that message's
/// answer instead of adding a new one.
/// </summary>
public static class ChatVideoRoutes
{
    const string Conversations = "ai/av/chat-video/conversations";
    const string Messages = "ai/av/chat-video/messages";
    const string Kind = "chat-video";

    static string Title(GatewayTask t) => t.Value("title", () => t.Input.Text("title"));

    static string Text(GatewayTask t) => $"Spoken content of {t.Input.Text("title")}, from video {t.Input.Text("uniqid")}.";

    static string Srt(GatewayTask t) => $"1\n00:00:00,000 --> 00:00:05,000\n{Text(t)}\n";

    static string Language(GatewayTask t) => t.Input.Text("language") == "" ? "en" : t.Input.Text("language");

    static object Item(GatewayTask t) => new
    {
        uniqid = t.Input.Text("uniqid"),
        availability = 1,
        title = Title(t),
        conversation_id = t.TaskId,
        created_at = t.CreatedAt.ToString(),
        vod_url = "",
        meta_list = new[]
        {
            new
            {
                languages = Language(t), content_summary = $"Summary of {Title(t)}: {Text(t)}", polishing_text = Text(t), content_srt = Srt(t),
                questions = new[] { $"What happens in {Title(t)}?" }
            }
        }
    };

    static (GatewayTask task, ChatMessage message) FindMessage(string messageId)
    {
        foreach (var task in TaskStore.All(Kind))
        {
            lock (task.Messages)
            {
                var message = task.Messages.FirstOrDefault(m => m.MessageId == messageId);
                if (message != null) return (task, message);
            }
        }
        return (null, null);
    }

    static string Answer(GatewayTask t, string prompt) => $"In {Title(t)}, about \"{prompt}\": {Text(t)}";

    public static void Map(RouteGroupBuilder api)
    {
        api.MapGet(Conversations, () =>
        {
            var items = TaskStore.All(Kind).Where(t => t.Done).Select(Item).ToList();
            return Reply(new { total_count = items.Count, items });
        });
        api.MapPost(Conversations, async (HttpRequest request) =>
        {
            var input = await Body(request);
            var task = TaskStore.Create(Kind, input, input.Text("uniqid") == "" ? "uniqid is empty" : null);
            return Reply(new { conversation_id = task.TaskId, title = input.Text("title"), language = input.Text("language") });
        });
        api.MapGet(Conversations + "/{id}", (string id) => TaskStore.Poll(Kind, id, task => new
        {
            conversation_id = task.TaskId, task_type = 1, state = task.State, progress = task.Progress,
            polishing_text = task.Done ? Text(task) : "", content_text = task.Done ? Text(task) : "", content_srt = task.Done ? Srt(task) : "",
            result = (object)null
        }));
        api.MapPut(Conversations + "/{id}", async (string id, HttpRequest request) =>
        {
            var task = TaskStore.Find(Kind, id);
            if (task == null) return NotFound();
            task.Set("title", (await Body(request)).Text("title"));
            return Reply(null);
        });
        api.MapDelete(Conversations + "/{id}", (string id) => TaskStore.Remove(TaskStore.Find(Kind, id)) ? Reply(null) : NotFound());
        api.MapPost(Messages, async (HttpRequest request) =>
        {
            var input = await Body(request);
            GatewayTask task;
            ChatMessage message;
            if (input.ContainsKey("message_id"))
            {
                (task, message) = FindMessage(input.Text("message_id"));
                if (message == null) return NotFound();
                message.Answer = Answer(task, message.Prompt);
            }
            else
            {
                task = TaskStore.Find(Kind, input.Text("conversation_id"));
                if (task == null) return NotFound();
                message = new ChatMessage { Prompt = input.Text("prompt"), Source = Text(task) };
                message.Answer = Answer(task, message.Prompt);
                lock (task.Messages) task.Messages.Add(message);
            }
            return Stream(message.Answer, message.ToModel(task.TaskId));
        });
        api.MapGet(Messages + "/{id}", (string id) =>
        {
            var task = TaskStore.Find(Kind, id);
            if (task == null) return NotFound();
            lock (task.Messages)
            {
                var messages = task.Messages.Select(m => m.ToModel(task.TaskId)).ToList();
                return Reply(new { total_count = messages.Count, item = new { conversation_id = task.TaskId, languages = new[] { Language(task) }, messages } });
            }
        });
        api.MapDelete(Messages + "/{id}", (string id) =>
        {
            var (task, message) = FindMessage(id);
            if (message == null) return NotFound();
            lock (task.Messages) task.Messages.Remove(message);
            return Reply(null);
        });
    }
}
