// Stand-in for the FlexiDesktop application server and the HTTP services the client calls, so that
// the client can be run on this machine: the WebSocket page server the client connects to
// (ws://localhost:PORT/), the configuration service SiteForm reads and UserConfiguration uploads to
// (/flexiwebservice/rest/service/...), and the copilot services CopilotForm calls (the greeting at
// AI_GREETING_URL, the streamed answer at COPILOT_URL). It is not the server: its pages only
// exercise the client's jobs, and every answer is computed from what the client sent.
//
// Start:  dotnet run --project stubs/FlexiServer -- <port> [<https port>]
// It listens on the loopback addresses only (127.0.0.1, and ::1 where there is one, because the
// client resolves "localhost"). The client builds the configuration service's address as
// https://<site host>/ with no port, that is port 443: give 443 as the second argument to serve
// the same endpoints there over HTTPS with the ASP.NET development certificate (trusted once with
// `dotnet dev-certs https --trust`).
using System.Net.WebSockets;
using System.Text;
using System.Text.RegularExpressions;
using FlexiServer;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

int port = args.Length > 0 ? int.Parse(args[0]) : 8765;
int httpsPort = args.Length > 1 ? int.Parse(args[1]) : 0;

WebApplicationBuilder builder = WebApplication.CreateBuilder();
builder.Logging.SetMinimumLevel(LogLevel.Warning);
// Stopped, it drops open sockets at once, as a server that goes away does (see the reconnect in the README).
builder.Services.Configure<HostOptions>(options => options.ShutdownTimeout = TimeSpan.FromSeconds(1));
builder.WebHost.ConfigureKestrel(options =>
{
    options.ListenLocalhost(port);
    if (httpsPort > 0)
    {
        options.ListenLocalhost(httpsPort, listen => listen.UseHttps());
    }
});
WebApplication app = builder.Build();
app.UseWebSockets();

// The last configuration uploaded per company, as the upload's body.
Dictionary<string, string> configurations = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

// The client's routing pre-fetch (GET /) gets a line of text; the WebSocket upgrade on / starts a session.
app.Map("/", async (HttpContext context) =>
{
    if (!context.WebSockets.IsWebSocketRequest)
    {
        await context.Response.WriteAsync("FlexiServer stand-in: connect with a WebSocket.");
        return;
    }
    string company = context.Request.Headers["MULTI_TENANT"].ToString();
    using WebSocket socket = await context.WebSockets.AcceptWebSocketAsync();
    try
    {
        await new Session(socket, company).Run();
    }
    catch (WebSocketException e)
    {
        Console.WriteLine("Session ended: " + e.Message);
    }
});

app.MapGet("/flexiwebservice/rest/service/getLatestConfiguration", (HttpRequest request) =>
{
    string company = request.Query["companyName"].ToString();
    lock (configurations)
    {
        return configurations.TryGetValue(company, out string body)
            ? Results.Text(body, "application/json")
            : Results.Text(new JObject { ["status"] = "E", ["message"] = "No configuration uploaded for company " + company }.ToString(), "application/json", null, 404);
    }
});

app.MapPost("/flexiwebservice/rest/service/uploadConfiguration", async (HttpRequest request) =>
{
    string body = await new StreamReader(request.Body).ReadToEndAsync();
    JObject upload;
    JObject settings;
    try
    {
        upload = JObject.Parse(body);
        settings = JObject.Parse((string)upload["file_config"] ?? "");
    }
    catch (JsonException e)
    {
        return Results.Text(new JObject { ["status"] = "E", ["message"] = "Not a configuration upload: " + e.Message }.ToString(), "application/json", null, 400);
    }
    string company = (string)upload["company_name"] ?? "";
    lock (configurations)
    {
        configurations[company] = body;
    }
    string message = "Configuration from " + upload["device_id"] + " saved for company " + company + ": " +
        (settings["siteList"]?.Count() ?? 0) + " sites, " + (settings["themePresetList"]?.Count() ?? 0) + " theme presets";
    return Results.Text(new JObject { ["status"] = "S", ["message"] = message }.ToString(), "application/json");
});

app.MapGet("/public/name/{company}/greetings", (string company) =>
{
    JArray suggestions = new JArray(Session.Menu.Where(entry => entry.Id != "LOGOUT")
        .Select(entry => new JObject { ["text"] = "How do I use the " + entry.Label + " page?" }));
    return Results.Text(new JObject
    {
        ["greetings"] = "Hello {USER}, I answer questions about the pages of " + company + ". Ask about the page you are on.",
        ["suggestions"] = suggestions
    }.ToString(), "application/json");
});

// The answer is streamed as "data:" lines holding JSON arrays, the text in AIMessageChunk parts and
// one knowledge_search tool result whose <img> the form shows in a carousel.
app.MapPost("/knowledge/stream", async (HttpContext context) =>
{
    JToken body = JToken.Parse(await new StreamReader(context.Request.Body).ReadToEndAsync());
    if (body.Type == JTokenType.String)
    {
        body = JToken.Parse((string)body);
    }
    JToken input = body["input"] ?? new JObject();
    string question = (string)input["question"] ?? "";
    string pageName = (string)input["page_name"] ?? "";
    List<string> parameters = (input["parameter"] as JArray ?? new JArray())
        .Select(parameter => "| " + parameter["key"] + " | " + parameter["value"] + " |").ToList();
    List<string> related = Session.Menu.Where(entry => question.Contains(entry.Label, StringComparison.OrdinalIgnoreCase) ||
        entry.Label.Split(' ').Any(word => word.Length > 3 && question.Contains(word, StringComparison.OrdinalIgnoreCase)))
        .Select(entry => "the menu entry **" + entry.Label + "**").ToList();

    string answer = "You asked: \"" + question + "\" (" + question.Split(' ', StringSplitOptions.RemoveEmptyEntries).Length + " words), as " +
        input["username"] + " of " + input["company"] + (pageName == "" ? ", from a list." : ", on the page **" + pageName + "**.") + "\n\n" +
        (related.Count > 0 ? "This is about " + string.Join(" and ", related) + ".\n\n" : "No menu entry matches the question.\n\n") +
        (parameters.Count > 0 ? "The page holds these values:\n\n| Field | Value |\n|---|---|\n" + string.Join("\n", parameters) + "\n" : "The page holds no values.\n");

    context.Response.ContentType = "text/event-stream";
    foreach (string part in Regex.Split(answer, @"(?<=\s)"))
    {
        JArray chunk = new JArray(new JObject { ["type"] = "AIMessageChunk", ["content"] = part });
        await context.Response.WriteAsync("data:" + chunk.ToString(Formatting.None) + "\n\n");
        await context.Response.Body.FlushAsync();
    }
    string image = "http://localhost:" + port + "/knowledge/image/" + Uri.EscapeDataString(question.Length > 40 ? question[..40] : question) + ".svg";
    JArray tool = new JArray(new JObject
    {
        ["type"] = "tool",
        ["name"] = "knowledge_search",
        ["content"] = "<p>Search for " + System.Net.WebUtility.HtmlEncode(question) + "</p><img src=\"" + image + "\">"
    });
    await context.Response.WriteAsync("data:" + tool.ToString(Formatting.None) + "\n\n");
});

// The carousel picture of a knowledge_search result: the question's text on a banner.
app.MapGet("/knowledge/image/{text}", (string text) => Results.Text(
    "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"480\" height=\"80\"><rect width=\"480\" height=\"80\" fill=\"#1565c0\"/>" +
    "<text x=\"16\" y=\"48\" fill=\"white\" font-size=\"20\">" + System.Net.WebUtility.HtmlEncode(text.Replace(".svg", "")) + "</text></svg>",
    "image/svg+xml"));

Console.WriteLine("FlexiServer stand-in on ws://localhost:" + port + "/" + (httpsPort > 0 ? " and https://localhost:" + httpsPort + "/" : ""));
Session.Load();
app.Run();
Session.Store();
