/*
 * Stand-in gateway task store. A POST creates a task; each GET of it moves its progress on by half
 * until state 1 (done). A task whose input lacks what the work needs ends with state -1 instead.
 */
using System.Collections.Concurrent;
using System.Text.Json.Nodes;

namespace IxraNexGateway;

public class GatewayTask
{
    private static int lastNumber;

    public GatewayTask(string kind, JsonObject input, string failure)
    {
        Kind = kind;
        Input = input;
        Failure = failure;
        Number = Interlocked.Increment(ref lastNumber);
        TaskId = Guid.NewGuid().ToString("N");
        CreatedAt = UpdatedAt = Gateway.Now();
    }

    public string Kind { get; }
    public JsonObject Input { get; }
    /// <summary>Why the task fails, or null when it can be done.</summary>
    public string Failure { get; }
    public int Number { get; }
    public string TaskId { get; }
    public int State { get; private set; }
    public int Progress { get; private set; }
    public long CreatedAt { get; }
    public long UpdatedAt { get; private set; }
    /// <summary>Results and edits kept by the task, such as its title or saved content.</summary>
    public Dictionary<string, string> Values { get; } = new();
    public List<ChatMessage> Messages { get; } = new();
    /// <summary>Fields of the task's model that later updates changed.</summary>
    public JsonObject Changes { get; } = new();

    public bool Done => State == 1;

    public void Advance()
    {
        if (State == 1 || State < 0)
        {
            return;
        }
        if (Failure != null)
        {
            State = -1;
            return;
        }
        Progress = Math.Min(100, Progress + 50);
        State = Progress == 100 ? 1 : 2;
    }

    public string Value(string key, Func<string> compute) => Values.TryGetValue(key, out var value) ? value : compute();

    public void Set(string key, string value)
    {
        Values[key] = value;
        UpdatedAt = Gateway.Now();
    }

    public void Change(string key, JsonNode value)
    {
        Changes[key] = value?.DeepClone();
        UpdatedAt = Gateway.Now();
    }

    /// <summary>Applies the changed fields that the model has.</summary>
    public JsonObject WithChanges(JsonObject model)
    {
        foreach (var (key, value) in Changes.Where(c => model.ContainsKey(c.Key)))
        {
            model[key] = value?.DeepClone();
        }
        return model;
    }
}

public class ChatMessage
{
    public string MessageId { get; } = Guid.NewGuid().ToString("N");
    public string Prompt { get; set; }
    public string Answer { get; set; }
    /// <summary>The part of the transcript that the answer was built from.</summary>
    public string Source { get; set; }
    public long CreatedAt { get; } = Gateway.Now();

    public object AnswerModel => new { text = Answer, sources = new[] { new { page = 1, text = Source } } };

    public object ToModel(string taskId) => new
    {
        message_id = MessageId,
        task_id = taskId,
        prompt = Prompt,
        answer = AnswerModel,
        state = 1,
        error = "",
        created_at = CreatedAt
    };
}

public static class TaskStore
{
    private static readonly ConcurrentDictionary<string, GatewayTask> tasks = new();

    public static GatewayTask Create(string kind, JsonObject input, string failure = null)
    {
        var task = new GatewayTask(kind, input, failure);
        tasks[task.TaskId] = task;
        return task;
    }

    /// <summary>Finds a task of a kind by its task id or by its number.</summary>
    public static GatewayTask Find(string kind, string id)
    {
        return tasks.Values.FirstOrDefault(t => t.Kind == kind && (t.TaskId == id || t.Number.ToString() == id));
    }

    /// <summary>Tasks of a kind, last updated first.</summary>
    public static IEnumerable<GatewayTask> All(string kind)
    {
        return tasks.Values.Where(t => t.Kind == kind).OrderByDescending(t => t.UpdatedAt).ThenByDescending(t => t.Number);
    }

    public static GatewayTask Get(string taskId) => taskId != null && tasks.TryGetValue(taskId, out var task) ? task : null;

    public static bool Remove(GatewayTask task) => task != null && tasks.TryRemove(task.TaskId, out _);

    /// <summary>A GET of a task: moves it on and answers its model, or 404 for an unknown id.</summary>
    public static IResult Poll(string kind, string id, Func<GatewayTask, object> model)
    {
        var task = Find(kind, id);
        if (task == null) return Gateway.NotFound();
        task.Advance();
        return Gateway.Reply(model(task));
    }

    /// <summary>Deletes the tasks named by the body's task_ids, or none and 404 if one is unknown.</summary>
    public static async Task<IResult> BatchDelete(string kind, HttpRequest request, object data)
    {
        var found = ((await Gateway.Body(request))["task_ids"] as JsonArray ?? new JsonArray()).Select(id => Find(kind, id?.ToString())).ToList();
        if (found.Count == 0 || found.Contains(null)) return Gateway.NotFound();
        found.ForEach(t => Remove(t));
        return Gateway.Reply(data);
    }
}
