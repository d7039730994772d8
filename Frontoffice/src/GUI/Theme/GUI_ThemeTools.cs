/*
 * Declares two enums: a light or dark theme mode, and the kinds of line a receipt can hold.
 */
namespace Frontoffice.GUI.Theme;

public enum ThemeMode {
	Light,
	Dark
}

public enum ReceiptLineType {
	Rule,
	Text,
	ExtraDescription,
	Serial,
	Discount,
	Condition,
	ManualDiscount,
	Deposit,
	HomeCopy,
	RemovalCost,
	OrderDiscount,
	Subtotal,
	Total,
	TotalRounding,
	TotalVat,
	Payment,
	ScrollFix,
	Header
}
