// Part of the platform stand-in: the till accounts (tables/Accounts.json, sent to tills with the
// database sync).
using System.Text.Json.Nodes;

namespace PlatformServer;

public static class AccountFunctions
{
	/// <summary>[accountId, pin]: the account's new PIN code; tills receive it with their next sync.</summary>
	[Function("updateAccountPINCode")]
	public static JsonNode? UpdateAccountPINCode(PlatformCall Call)
	{
		Call.Device(Call.State.Devices());
		var Pin = Call.Text(1);
		if (Pin.Length != 4 || !Pin.All(char.IsAsciiDigit))
		{
			throw new PlatformError("A PIN code has four digits", "INVALID_PIN");
		}
		var Accounts = Call.State.Table("Accounts");
		var Account = Accounts.OfType<JsonObject>().FirstOrDefault(Row => (int?)Row["account_accountId"] == (int?)Call.Parameter(0))
			?? throw new PlatformError("The account is not known to the platform", "ACCOUNT_UNKNOWN");
		Account["account_PINCode"] = Pin;
		Call.State.SaveTable("Accounts", Accounts);
		return true;
	}
}
