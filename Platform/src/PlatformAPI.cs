using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Platform;

/// <summary>
/// Client of the platform. A call is POST {base}api/{function} with {"parameters":[...]}; the
/// reply is {"result": ...}, or {"message", "code"} on failure. The base address comes from
/// PLATFORM_API_URL. The device registration and the location information are kept in the
/// application's data folder, beside the other state files.
/// </summary>
public static class PlatformAPI
{
    static string AppId = "";
    static string AppSecret = "";
    static readonly HttpClient Client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
    static JObject Device = LoadState("Device.json");

    /// <summary>Local settings received from the platform, such as "locationInformation".</summary>
    public static JObject Settings = LoadState("Location.json");

    public static string BaseUrl()
    {
        var url = Environment.GetEnvironmentVariable("PLATFORM_API_URL") ?? "http://127.0.0.1:5180/";
        return url.EndsWith("/") ? url : url + "/";
    }

    public static void AppCredentials(string AppId, string AppSecret)
    {
        PlatformAPI.AppId = AppId;
        PlatformAPI.AppSecret = AppSecret;
    }

    public static async Task<dynamic> Request(string Function, APIParameters Parameters)
    {
        return await Request(Function, Parameters, 100, CancellationToken.None);
    }

    public static async Task<dynamic> Request(string Function, APIParameters Parameters, int Timeout)
    {
        return await Request(Function, Parameters, Timeout, CancellationToken.None);
    }

    /// <summary>
    /// Returns the reply as a JToken. Every failure is a PlatformException; a cancel or a timeout
    /// (seconds; 0 = none, as AwaitAPIWindow's requests without one pass) is a TaskCanceledException.
    /// </summary>
    public static async Task<dynamic> Request(string Function, APIParameters Parameters, int Timeout, CancellationToken Token)
    {
        using var Limit = CancellationTokenSource.CreateLinkedTokenSource(Token);
        // A timeout of 0 seconds means none (AwaitAPIWindow's default).
        if (Timeout > 0)
        {
            Limit.CancelAfter(TimeSpan.FromSeconds(Timeout));
        }
        using var Message = new HttpRequestMessage(HttpMethod.Post, BaseUrl() + "api/" + Function);
        Message.Headers.Add("X-App-Id", AppId);
        Message.Headers.Add("X-App-Secret", AppSecret);
        if (DeviceToken() != "")
        {
            Message.Headers.Add("X-Device-Token", DeviceToken());
        }
        var Body = new JObject { ["parameters"] = JArray.FromObject(Parameters ?? new APIParameters()) };
        Message.Content = new StringContent(Body.ToString(Formatting.None), Encoding.UTF8, "application/json");

        string Text;
        HttpResponseMessage Response;
        try
        {
            Response = await Client.SendAsync(Message, Limit.Token).ConfigureAwait(false);
            Text = await Response.Content.ReadAsStringAsync(Limit.Token).ConfigureAwait(false);
        }
        catch (OperationCanceledException Canceled)
        {
            throw new TaskCanceledException(Canceled.Message, Canceled);
        }
        catch (Exception Error)
        {
            throw new PlatformException(Error.Message, "CONNECTION_FAILED");
        }

        JObject Reply;
        try
        {
            Reply = JObject.Parse(Text);
        }
        catch (JsonException)
        {
            throw new PlatformException($"Invalid reply from the platform ({(int)Response.StatusCode})", "INVALID_RESPONSE");
        }
        if (!Response.IsSuccessStatusCode)
        {
            throw new PlatformException((string?)Reply["message"] ?? Response.ReasonPhrase ?? "", (string?)Reply["code"] ?? ((int)Response.StatusCode).ToString());
        }
        return Reply["result"] ?? JValue.CreateNull();
    }

    /// <summary>
    /// Registers this device with the platform and keeps what it returns: the token that
    /// identifies the device from then on, its description, the app identifier and the modules
    /// licensed to it.
    /// </summary>
    public static async Task RegisterDevice(string CustomerNumber, string RegistrationCode, string Description)
    {
        JObject Registration = await Request("registerDevice", new APIParameters { CustomerNumber, RegistrationCode, Description });
        Device = Registration;
        SaveState("Device.json", Device);
    }

    /// <summary>
    /// True when the device is registered. With Refresh the platform is asked for the device's
    /// current information first; a registration the platform no longer knows is dropped, while
    /// an unreachable platform keeps the local one.
    /// </summary>
    public static bool DeviceConfigurated(bool Refresh)
    {
        if (DeviceToken() == "")
        {
            return false;
        }
        if (Refresh)
        {
            try
            {
                JObject Information = Task.Run(async () => (JObject)await Request("fetchDeviceInformation", new APIParameters(), 10)).GetAwaiter().GetResult();
                Information["deviceToken"] = DeviceToken();
                Device = Information;
                SaveState("Device.json", Device);
            }
            catch (PlatformException Error) when (Error.Code == "DEVICE_UNKNOWN")
            {
                Device = new JObject();
                SaveState("Device.json", Device);
                return false;
            }
            catch (Exception Error)
            {
                Console.WriteLine("Device information not refreshed: " + Error.Message);
            }
        }
        return true;
    }

    public static bool ModuleAvailable(string Module)
    {
        return Device["modules"] is JArray Modules && Modules.Any(Item => (string?)Item == Module);
    }

    public static string DeviceDescription() => (string?)Device["description"] ?? "";
    public static string AppIdentifier() => (string?)Device["appIdentifier"] ?? "";
    public static string CustomerNumber() => (string?)Device["customerNumber"] ?? "";
    public static string DeviceToken() => (string?)Device["deviceToken"] ?? "";
    /// <summary>The number the platform gave this device; receipts carry it as order_deviceId.</summary>
    public static int DeviceId() => (int?)Device["deviceId"] ?? 0;

    public static async Task UpdateDeviceDescription(string Description)
    {
        await Request("updateDeviceDescription", new APIParameters { Description });
        Device["description"] = Description;
        SaveState("Device.json", Device);
    }

    public static async Task LoadLocationInformation()
    {
        Settings["locationInformation"] = (JToken)await Request("fetchLocationInformation", new APIParameters());
        SaveState("Location.json", Settings);
    }

    public static JToken GetLocationInformation()
    {
        return Settings["locationInformation"] ?? new JObject();
    }

    /// <summary>True when the platform asks this device to drop its open receipts.</summary>
    public static bool CheckOrderReset()
    {
        return Task.Run(async () => (bool)await Request("checkOrderReset", new APIParameters())).GetAwaiter().GetResult();
    }

    public static string CDNUrl(string HashFile)
    {
        return BaseUrl() + "cdn/" + HashFile;
    }

    static string StatePath(string File)
    {
        return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), AppDomain.CurrentDomain.FriendlyName, File);
    }

    static JObject LoadState(string File)
    {
        var FilePath = StatePath(File);
        return System.IO.File.Exists(FilePath) ? JObject.Parse(System.IO.File.ReadAllText(FilePath)) : new JObject();
    }

    static void SaveState(string File, JObject State)
    {
        SafeFileWrite.SafeFileWrite.WriteAllText(StatePath(File), State.ToString());
    }
}
