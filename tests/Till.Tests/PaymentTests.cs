using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Frontoffice;
using Frontoffice.GUI;
using Xunit;

namespace Till.Tests;

public class CardPaymentTests
{
	static EFTTransactionWindow Paying(MainWindow Main, string Amount, bool Totalled = true)
	{
		Till.Type(Main, Amount);
		Till.Press(Main, "Bancontact");
		if (Totalled)
		{
			// Bancontact has no transaction cost: the till still asks to accept 0.00.
			Sale.Answer<Platform.GUI.Messages.Confirm>("YesButton");
		}
		return Till.Shown<EFTTransactionWindow>();
	}

	[AvaloniaFact]
	public async Task ACardPaymentIsBookedOnlyWhenTheTerminalOrTheCashierApprovesIt()
	{
		using var Server = new PlatformServerFixture();
		using var Terminal = new Device("easyctep.py", "EFTTerminal", "IO_Drivers.EFTTerminals.EasyCTEP");
		Terminal.Settings.PaymentMethodId = 2;
		Terminal.Settings.AdditionalFields["TerminalID"] = "1234567";
		var Main = await Sale.Started(1, Terminal.Settings);
		try
		{
			Till.Until(() => CheckoutCore.Hardware.Connections.GetProcessState("easyctep.py") == IO_Tools.SubprocessState.Started, "the terminal");

			// Before a total, the card method takes a transaction of its own: a receipt of its own.
			Paying(Main, "500", false);
			Terminal.WaitFor("approved SALE 500");
			Till.Click(Till.Shown<ReceiptFinishWindow>(), "CloseButton");
			Till.Until(() => Till.PlatformReceipts(Server).Any(Receipt => (string?)Receipt["order_type"] == "EFTTRANSFER"), "the transfer receipt");

			Till.Press(Main, "Croissant");
			Till.Press(Main, "Totaal");

			// Refused by the card: closing the window books nothing.
			var Window = Paying(Main, "113");
			Till.Until(() => Window.FindControl<Button>("Retry")!.IsVisible, "the refusal");
			Assert.Equal("Geweigerd door de kaart", Till.Text(Window, "TransactionStatus"));
			Till.Click(Window, "Close");
			Till.Until(() => !Window.IsVisible, "the closed window");
			Assert.Empty(Sale.Order().order_payments);

			// No card presented: the cashier cancels, retries, cancels again and approves by hand.
			Window = Paying(Main, "114");
			Terminal.WaitFor("waiting");
			Till.Click(Window, "Cancel");
			Till.Until(() => Window.FindControl<Button>("Retry")!.IsVisible, "the cancellation");
			Assert.Equal("Geannuleerd door de klant", Till.Text(Window, "TransactionStatus"));
			Till.Click(Window, "Retry");
			Terminal.WaitFor("waiting");
			Till.Click(Window, "Cancel");
			Till.Until(() => Window.FindControl<Button>("ManualApprove")!.IsVisible, "the cancellation");
			Till.Click(Window, "ManualApprove");
			Till.Until(() => Sale.Order().order_payments.Count == 1, "the approved payment");
			Assert.Equal((1.14, "Handmatig goedgekeurd"), (Sale.Order().order_payments[0].payment_amount, Sale.Order().order_payments[0].payment_response));

			// The rest is approved by the terminal and finishes the receipt.
			var Order = Sale.Order().order_receiptNumber;
			Paying(Main, "");
			Terminal.WaitFor("approved SALE 16");
			Till.Shown<ReceiptFinishWindow>();
			var Payments = Receipts.LoadReceipt(Order).order_payments;
			Assert.Equal(("FINAL", "Bancontact"), (Receipts.LoadReceipt(Order).order_state, Payments[1].payment_cardBrandName));
		}
		finally
		{
			Till.CloseAll();
		}
	}
}
