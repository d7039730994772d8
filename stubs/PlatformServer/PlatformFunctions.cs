// Part of the platform stand-in: how a call finds its function, its caller and its parameters.
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace PlatformServer;

/// <summary>Marks a public static method (PlatformCall) -> JsonNode? as the answer to one API function.</summary>
[AttributeUsage(AttributeTargets.Method)]
public class FunctionAttribute(string Name) : Attribute
{
	public string Name { get; } = Name;
}

/// <summary>An error reply: {"message", "code"} with the given HTTP status.</summary>
public class PlatformError(string Message, string Code, int Status = 400) : Exception(Message)
{
	public string Code { get; } = Code;
	public int Status { get; } = Status;
}

public static class PlatformFunctions
{
	static readonly Dictionary<string, Func<PlatformCall, JsonNode?>> Functions = typeof(PlatformFunctions).Assembly.GetTypes()
		.SelectMany(Type => Type.GetMethods(BindingFlags.Public | BindingFlags.Static))
		.Where(Method => Method.GetCustomAttribute<FunctionAttribute>() != null)
		.ToDictionary(Method => Method.GetCustomAttribute<FunctionAttribute>()!.Name, Method => Method.CreateDelegate<Func<PlatformCall, JsonNode?>>());

	public static Func<PlatformCall, JsonNode?> Find(string Name)
	{
		return Functions.TryGetValue(Name, out var Function) ? Function : throw new PlatformError($"Unknown function \"{Name}\"", "UNKNOWN_FUNCTION", 404);
	}
}

/// <summary>One API call: the application it comes from (checked against platform.json), the device token and the parameters.</summary>
public class PlatformCall
{
	public PlatformState State { get; }
	public JsonArray Parameters { get; }
	public string AppIdentifier { get; }
	public string DeviceToken { get; }

	public PlatformCall(PlatformState State, IHeaderDictionary Headers, JsonArray Parameters)
	{
		this.State = State;
		this.Parameters = Parameters;
		DeviceToken = Headers["X-Device-Token"].ToString();
		var Application = State.Platform()["applications"]!.AsArray()
			.FirstOrDefault(App => (string?)App!["appId"] == Headers["X-App-Id"].ToString() && (string?)App!["appSecret"] == Headers["X-App-Secret"].ToString());
		AppIdentifier = (string?)Application?["appIdentifier"] ?? throw new PlatformError("The application credentials are not known to the platform", "APP_UNKNOWN", 401);
	}

	/// <summary>The calling device's record in devices.json; an unknown token is an error.</summary>
	public JsonObject Device(JsonObject Devices)
	{
		return Devices[DeviceToken] as JsonObject ?? throw new PlatformError("This device is not registered with the platform", "DEVICE_UNKNOWN", 401);
	}

	public JsonNode? Parameter(int Index)
	{
		return Index < Parameters.Count ? Parameters[Index] : throw new PlatformError($"Parameter {Index + 1} is missing", "INVALID_PARAMETERS");
	}

	public string Text(int Index)
	{
		var Value = Parameter(Index);
		return Value?.GetValueKind() == JsonValueKind.String ? Value.GetValue<string>() : Value?.ToJsonString() ?? "";
	}
}
