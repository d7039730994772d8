/*
 * Walks one sale through the customer form: creating a foreign business, removing the customer
 * again, choosing a private customer by e-mail address, then a known business by VAT number whose
 * receipt is put on account. Enter types into the RelationTextBox whose Tag names the field and
 * raises a KeyUp of Enter on it, which is how the form is made to act on the value, such as
 * finding relations or checking a VAT number. Recognised builds on Enter to pick a known relation
 * by VAT number. The checks read the order's VAT type and relation, the Relations.json table the
 * PlatformServerFixture writes, and the stored state of the finished receipt.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.VisualTree;
using AvaloniaTools;
using Frontoffice.GUI;
using Newtonsoft.Json.Linq;
using Platform.GUI.Messages;
using Xunit;

namespace Till.Tests;

public class CustomerTests
{
	/// <summary>Types into the customer form's field (as bound to the relation) and releases the key.</summary>
	public static void Enter(RelationWindow Form, string Field, string Text)
	{
		// Takes the first box whose Tag equals the field name, and throws if there is none.
		var Box = Form.GetVisualDescendants().OfType<RelationTextBox>().First(Box => (string?)Box.Tag == Field);
		Box.Text = Text;
		// The key event is raised on the box itself, so it reaches only that box's handlers.
		Box.RaiseEvent(new KeyEventArgs { RoutedEvent = InputElement.KeyUpEvent, Key = Key.Enter });
	}

	/// <summary>The customer form opened on the receipt, filled from the relation known by its VAT number.</summary>
	public static RelationWindow Recognised(RelationWindow Form, string Vat)
	{
		Enter(Form, "relation_vat", Vat);
		var Found = Till.Shown<FoundRelationsWindow>();
		Till.Click(Found, "SelectButton");
		// Waits until the form holds a stored relation (id above 0) whose VAT check came back
		// VALID.
		Till.Until(() => Form.Relation.relation_relationId > 0 && Form.Relation.relation_vatViesVerified == "VALID", "the known customer, checked");
		return Form;
	}

	[AvaloniaFact]
	public async Task ACustomerIsRecognisedCheckedCreatedRemovedAndBuysOnAccount()
	{
		using var Server = new PlatformServerFixture();
		var Main = await Sale.Started();
		try
		{
			// A new foreign business: its VAT number is valid, so it is not VAT liable here.
			Sale.Press(Main, "Klant");
			var Form = Till.Shown<RelationWindow>();
			Enter(Form, "relation_companyname", "Bakkerij Jansen");
			// A valid VAT number from another country makes the relation not VAT liable (N).
			Enter(Form, "relation_vat", "NL123456782B01");
			Till.Until(() => Form.Relation.relation_vatViesVerified == "VALID", "the VIES check");
			Assert.Equal("N", Form.Relation.relation_vatLiable);
			foreach (var (Field, Text) in new[] { ("person_lastname", "Jansen"), ("address_street", "Markt"), ("address_housenumber", "1"), ("address_zipcode", "4811"), ("address_city", "Breda") })
			{
				Enter(Form, Field, Text);
			}
			// The first save is refused because no country has been chosen yet.
			Till.Click(Form, "SaveButton");
			Assert.Equal("Vul het veld Land in.", Sale.Answer<Alert>("OkButton"));
			var Country = Form.GetVisualDescendants().OfType<ComboBox>().First(Box => (string?)Box.Tag == "address_countryId");
			Country.SelectedItem = Country.Items.Cast<ComboBoxItemPair>().First(Pair => Pair.Label == "Nederland");
			Till.Click(Form, "SaveButton");
			// The first confirm is answered without checking its text; the second one turns on
			// intra-community delivery, which sets the order's VAT type to NONE.
			Sale.Answer<Confirm>("YesButton");
			Assert.Equal("Deze klant is niet btw-plichtig. Intracommunautaire levering toepassen?", Sale.Answer<Confirm>("YesButton"));
			Till.Until(() => Sale.Order().order_vatType == "NONE", "the intra-community customer");
			var Stored = JArray.Parse(File.ReadAllText(Path.Combine(Server.StateFolder, "tables", "Relations.json"))).Single(Row => (string?)Row["relation_companyname"] == "Bakkerij Jansen");
			// The row stored on the platform must carry the relation id the order got, and N as
			// its VAT liability.
			Assert.Equal((Sale.Order().order_relationId, "N"), ((int?)Stored["relation_relationId"], (string?)Stored["relation_vatLiable"]));

			// No customer any more.
			Sale.Press(Main, "Klant");
			Till.Click(Till.Shown<RelationWindow>(), "AnonymousButton");
			// Without a customer, the order goes back to relation id -1 and VAT type INCLUDE.
			Till.Until(() => Sale.Order().order_vatType == "INCLUDE" && Sale.Order().order_relationId == -1, "the customer removed");

			// A private customer, recognised by the e-mail address: the receipt shows the full name.
			Sale.Press(Main, "Croissant");
			Sale.Press(Main, "Klant");
			var Private = Till.Shown<RelationWindow>();
			Enter(Private, "person_mailaddress", "jan.desmet@mail.example");
			Till.Click(Till.Shown<FoundRelationsWindow>(), "SelectButton");
			Till.Until(() => Private.Relation.relation_relationId == 2, "the private customer");
			Till.Click(Private, "SaveButton");
			var Lines = Main.FindControl<Frontoffice.GUI.Theme.ThemeReceipt>("ReceiptLines")!;
			// The chosen customer's full name shows up as the description of a receipt line.
			Till.Until(() => Lines.GetVisualDescendants().OfType<DataGrid>().First().ItemsSource!.Cast<Frontoffice.GUI.Theme.ReceiptLine>().Any(Line => Line.rule_description == "Jan De Smet"), "the customer's name");

			// A known customer who buys on account, recognised by the VAT number.
			Sale.Press(Main, "Klant");
			Till.Click(Recognised(Till.Shown<RelationWindow>(), "BE0412345614"), "SaveButton");
			Till.Until(() => Sale.Order().order_relationId == 1, "the known customer");
			// The known relation brings its invoice company name and price level 2 to the order.
			Assert.Equal(("Brasserie Het Pleintje", 2), (Sale.Order().order_invoiceCompanyname, Sale.Order().order_pricelevel));
			var Order = Sale.Order().order_receiptNumber;
			Sale.Press(Main, "Totaal");
			Sale.Press(Main, "Ticket op rekening");
			Assert.Equal("Het ticket op rekening van de klant zetten?", Sale.Answer<Confirm>("YesButton"));
			Till.Shown<ReceiptFinishWindow>();
			// The receipt is read back as FINAL, with ONACCOUNT as its requested payment moment.
			Assert.Equal(("FINAL", "ONACCOUNT"), (Frontoffice.Receipts.LoadReceipt(Order).order_state, Frontoffice.Receipts.LoadReceipt(Order).order_requestedPaymentMoment));
		}
		finally
		{
			Sale.Done();
		}
	}
}
