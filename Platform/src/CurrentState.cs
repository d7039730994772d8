using Newtonsoft.Json;

namespace Platform;

public class CurrentStateObject
{
    public int AccountId { get; set; }
}

/// <summary>
/// What the till must remember across a restart, such as the logged-in account; kept in the
/// application's data folder.
/// </summary>
public static class CurrentState
{
    static string StateFile()
    {
        return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), AppDomain.CurrentDomain.FriendlyName, "CurrentState.json");
    }

    public static CurrentStateObject FetchCurrentState()
    {
        return File.Exists(StateFile()) ? JsonConvert.DeserializeObject<CurrentStateObject>(File.ReadAllText(StateFile())) ?? new() : new();
    }

    public static void SetAccountId(int AccountId)
    {
        var State = FetchCurrentState();
        State.AccountId = AccountId;
        SafeFileWrite.SafeFileWrite.WriteAllText(StateFile(), JsonConvert.SerializeObject(State));
    }
}
