// Stand-in for the cloud platform the till registers with and takes its database from (the real
// service is not available). A call is POST /api/{function} with {"parameters":[...]} and the
// headers X-App-Id, X-App-Secret and X-Device-Token; the reply is {"result": ...}, or
// {"message", "code"} with a non-2xx status. CDN files are served from /cdn/{file}. Everything is
// answered from the state folder, which starts as a copy of the seed in data/.
using System.Text.Json;
using System.Text.Json.Nodes;
using PlatformServer;

var Builder = WebApplication.CreateBuilder(args);
if (Builder.Configuration["urls"] == null)
{
	Builder.WebHost.UseUrls("http://127.0.0.1:5180");
}
var State = PlatformState.Open(
	Builder.Configuration["state"] ?? Builder.Configuration["PLATFORM_STATE_DIR"] ?? Path.Combine(Path.GetTempPath(), "PlatformServer"),
	Builder.Configuration["seed"] ?? Path.Combine(AppContext.BaseDirectory, "PlatformData"));
var App = Builder.Build();

App.MapPost("/api/{function}", async (string function, HttpRequest Request) =>
{
	try
	{
		var Body = await JsonNode.ParseAsync(Request.Body) as JsonObject;
		var Parameters = Body?["parameters"] as JsonArray ?? new JsonArray();
		var Function = PlatformFunctions.Find(function);
		lock (State)
		{
			var Call = new PlatformCall(State, Request.Headers, Parameters);
			return Results.Json(new JsonObject { ["result"] = Function(Call) });
		}
	}
	catch (PlatformError Error)
	{
		return Results.Json(new JsonObject { ["message"] = Error.Message, ["code"] = Error.Code }, statusCode: Error.Status);
	}
	catch (JsonException Error)
	{
		return Results.Json(new JsonObject { ["message"] = "The request is not valid JSON: " + Error.Message, ["code"] = "INVALID_REQUEST" }, statusCode: 400);
	}
	catch (Exception Error)
	{
		return Results.Json(new JsonObject { ["message"] = Error.Message, ["code"] = "SERVER_ERROR" }, statusCode: 500);
	}
});

App.MapGet("/cdn/{file}", (string file) =>
{
	var FilePath = Path.Combine(State.Folder, "cdn", Path.GetFileName(file));
	return File.Exists(FilePath) ? Results.File(FilePath, "application/octet-stream") : Results.NotFound();
});

App.Run();
