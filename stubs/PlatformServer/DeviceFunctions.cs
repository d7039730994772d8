// Part of the platform stand-in: device registration and the device's own information.
using System.Security.Cryptography;
using System.Text.Json.Nodes;

namespace PlatformServer;

public static class DeviceFunctions
{
	/// <summary>[customerNumber, registrationCode, description]: registers a device of the customer and hands out its token.</summary>
	[Function("registerDevice")]
	public static JsonNode? RegisterDevice(PlatformCall Call)
	{
		var Customer = Call.State.Platform()["customer"]!;
		if (Call.Text(0) != (string?)Customer["customerNumber"] || !Customer["registrationCodes"]!.AsArray().Any(Code => (string?)Code == Call.Text(1)))
		{
			throw new PlatformError("The customer number or the registration code is not valid", "REGISTRATION_INVALID");
		}
		var Token = RandomNumberGenerator.GetHexString(40, true);
		var Devices = Call.State.Devices();
		Devices[Token] = new JsonObject
		{
			["customerNumber"] = Call.Text(0),
			["description"] = Call.Text(2),
			["appIdentifier"] = Call.AppIdentifier,
			["registered"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
			["lastSync"] = null,
			["orderReset"] = false
		};
		Call.State.SaveDevices(Devices);
		return Information(Token, (JsonObject)Devices[Token]!);
	}

	[Function("fetchDeviceInformation")]
	public static JsonNode? FetchDeviceInformation(PlatformCall Call)
	{
		return Information(Call.DeviceToken, Call.Device(Call.State.Devices()));
	}

	/// <summary>[description]</summary>
	[Function("updateDeviceDescription")]
	public static JsonNode? UpdateDeviceDescription(PlatformCall Call)
	{
		var Devices = Call.State.Devices();
		Call.Device(Devices)["description"] = Call.Text(0);
		Call.State.SaveDevices(Devices);
		return true;
	}

	/// <summary>True once after a reset of the device's open orders was requested ("orderReset" in devices.json).</summary>
	[Function("checkOrderReset")]
	public static JsonNode? CheckOrderReset(PlatformCall Call)
	{
		var Devices = Call.State.Devices();
		var Device = Call.Device(Devices);
		var Reset = (bool?)Device["orderReset"] ?? false;
		if (Reset)
		{
			Device["orderReset"] = false;
			Call.State.SaveDevices(Devices);
		}
		return Reset;
	}

	/// <summary>The platform licenses no modules to any device.</summary>
	static JsonObject Information(string Token, JsonObject Device)
	{
		return new JsonObject
		{
			["deviceToken"] = Token,
			["customerNumber"] = Device["customerNumber"]?.DeepClone(),
			["description"] = Device["description"]?.DeepClone(),
			["appIdentifier"] = Device["appIdentifier"]?.DeepClone(),
			["modules"] = new JsonArray()
		};
	}
}
