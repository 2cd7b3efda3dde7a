// The back-end stand-in (the app's server). Loads its state from data.json at start, keeps it in
// memory and computes every answer from that state and the call's parameters. The contract is
// shared/API.md. E-mail inside it is a plain stand-in: what would be sent goes to the log.
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

// Answers the app's HTTP calls from state read once from a JSON file and kept in memory.
// /api/Authenticate checks Basic credentials and returns a new token in the Token header, and any
// other call without an issued token gets 401. A GET on PhoneAppTools with pdf serves a file from
// documents; other calls go to State.Handle under one lock, and a null answer gives 404.
var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseUrls(Environment.GetEnvironmentVariable("PHONEAPP_SERVER_URLS") ?? "http://localhost:4443");
var app = builder.Build();

var dataPath = Environment.GetEnvironmentVariable("PHONEAPP_SERVER_DATA") ?? Path.Combine(AppContext.BaseDirectory, "data.json");
var state = new State(JsonNode.Parse(File.ReadAllText(dataPath)).AsObject());
var tokens = new HashSet<string>();
var sync = new object();

app.Use(async (context, next) =>
{
    var path = context.Request.Path.Value ?? "";
    if (!path.Equals("/api/Authenticate", StringComparison.OrdinalIgnoreCase)
        && !tokens.Contains(context.Request.Headers["Token"].ToString()))
    {
        context.Response.StatusCode = 401;
        return;
    }
    await next();
});

app.MapPost("/api/Authenticate", (HttpContext context) =>
{
    var header = context.Request.Headers.Authorization.ToString();
    var credentials = header.StartsWith("Basic ") ? Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6))) : "";
    if (!state.ApiUserValid(credentials)) return Results.Unauthorized();
    var token = Guid.NewGuid().ToString("N");
    lock (sync) tokens.Add(token);
    context.Response.Headers["Token"] = token;
    return Results.Ok();
});

app.MapMethods("/api/{**table}", new[] { "GET", "POST", "PUT" }, (HttpContext context, string table) =>
{
    if (context.Request.Method == "GET" && table.Equals("PhoneAppTools", StringComparison.OrdinalIgnoreCase) && context.Request.Query.ContainsKey("pdf"))
    {
        var document = Path.Combine(AppContext.BaseDirectory, "documents", Path.GetFileName(context.Request.Query["pdf"].ToString()));
        return File.Exists(document) ? Results.File(File.ReadAllBytes(document), "application/pdf") : Results.NotFound();
    }
    var query = context.Request.Query.ToDictionary(q => q.Key, q => q.Value.ToString(), StringComparer.OrdinalIgnoreCase);
    string body = null;
    if (context.Request.ContentLength > 0)
        body = new StreamReader(context.Request.Body).ReadToEndAsync().Result;
    lock (sync)
    {
        var answer = state.Handle(context.Request.Method, table, new Query(query), body);
        if (answer == null) return Results.NotFound();
        return Results.Content(answer == State.JsonNull ? "null" : answer.ToJsonString(), "application/json");
    }
});

app.Run();

/// <summary>The call's query, matched case-insensitively.</summary>
public class Query
{
    readonly Dictionary<string, string> values;
    public Query(Dictionary<string, string> values) { this.values = values; }
    public bool Has(string key) => values.ContainsKey(key);
    public IEnumerable<string> Keys => values.Keys;
    public string this[string key] => values.TryGetValue(key, out var value) ? value : null;
    /// <summary>A flag the app sends as bool.ToString() or "true".</summary>
    public bool Flag(string key) => this[key] == "true" || this[key] == "True";
    public bool Only(params string[] keys) => values.Count == keys.Length && keys.All(Has);
}
