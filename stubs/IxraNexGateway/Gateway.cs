/*
 * Stand-in gateway core: the app, its token rule, the JSON envelope and the streamed replies.
 * Routes under open/ need no token, all others answer 401 without "Authorization: Bearer <token>".
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace IxraNexGateway;

public static class Gateway
{
    public const string PathBase = "/app/ixranex/v2";

    public static readonly JsonSerializerOptions JsonOptions = new() { PropertyNamingPolicy = null };

    public static WebApplication Create(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        if (string.IsNullOrEmpty(builder.Configuration["urls"]))
        {
            builder.WebHost.UseUrls("http://127.0.0.1:5080");
        }
        var app = builder.Build();
        app.Use(async (context, next) =>
        {
            var path = context.Request.Path.Value ?? "";
            var open = !path.StartsWith(PathBase + "/") || path.StartsWith(PathBase + "/open/");
            var auth = context.Request.Headers.Authorization.ToString();
            if (!open && (!auth.StartsWith("Bearer ") || auth.Trim().Length <= "Bearer".Length))
            {
                await Reply(null, 401, "Unauthorized").ExecuteAsync(context);
                return;
            }
            await next();
        });
        var api = app.MapGroup(PathBase);
        AudioRoutes.Map(api);
        SpeechRoutes.Map(api, app);
        ChatVideoRoutes.Map(api);
        VideoTranslationRoutes.Map(api);
        return app;
    }

    /// <summary>The gateway's envelope {status, message, data}; the HTTP code follows status.</summary>
    public static IResult Reply(object data, int status = 200, string message = "Successful operation")
    {
        return Results.Json(new { status, message, data }, JsonOptions, statusCode: status);
    }

    public static IResult NotFound() => Reply(null, 404, "Not found");

    public static async Task<JsonObject> Body(HttpRequest request)
    {
        using var reader = new StreamReader(request.Body);
        var text = await reader.ReadToEndAsync();
        return string.IsNullOrWhiteSpace(text) ? new JsonObject() : JsonNode.Parse(text) as JsonObject ?? new JsonObject();
    }

    /// <summary>A member of a request as text, whether it was sent as a string or a number.</summary>
    public static string Text(this JsonObject input, string key)
    {
        var node = input[key];
        return node == null ? "" : node.GetValueKind() == JsonValueKind.String ? node.GetValue<string>() : node.ToJsonString();
    }

    public static int Number(this JsonObject input, string key)
    {
        return int.TryParse(input.Text(key), out var value) ? value : 0;
    }

    public static int Query(this HttpRequest request, string key, int fallback)
    {
        return int.TryParse(request.Query[key], out var value) ? value : fallback;
    }

    public static List<T> Page<T>(IEnumerable<T> items, int page, int perPage)
    {
        return items.Skip(Math.Max(page - 1, 0) * perPage).Take(perPage).ToList();
    }

    public static long Now() => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

    /// <summary>
    /// A streamed reply: one JSON line a piece of the text ({"e":"0","d":piece}), then the final
    /// object ({"e":"1","d":final}). The pieces join up to the text.
    /// </summary>
    public static IResult Stream(string text, object final) => new StreamedReply(text, final);

    private sealed class StreamedReply(string text, object final) : IResult
    {
        public async Task ExecuteAsync(HttpContext context)
        {
            context.Response.ContentType = "text/event-stream";
            foreach (var piece in Regex.Split(text, @"(?<=\s)").Where(p => p.Length > 0))
            {
                await context.Response.WriteAsync(JsonSerializer.Serialize(new { e = "0", d = piece }, JsonOptions) + "\n");
                await context.Response.Body.FlushAsync();
            }
            await context.Response.WriteAsync(JsonSerializer.Serialize(new { e = "1", d = final }, JsonOptions) + "\n");
        }
    }
}
