/*
 * Mutable value struct bundling six boolean flags, current and previous integer amounts and an
 * input string; a default instance has every flag false, both amounts zero and Input null.
 */
namespace Frontoffice.GUI;

public struct InputRuleDetails {
	public bool Valid;
	public bool Return;
	public bool OpenPrice;
	public bool AutoAmount;
	public bool EntryAdd;
	public bool ReadArticle;
	public int Amount;
	public int PreviousAmount;
	public string Input;
}
