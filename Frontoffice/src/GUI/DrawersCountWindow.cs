/*
 * Runs a cash-drawer count window: the user enters per-coin amounts and rolls for a counted pass
 * and a disposed pass, plus counted totals per payment method, and the window compares them with
 * the drawer's expected contents before sending everything as a "finalizeDrawerCount" request.
 * ForDrawer fills the header and summary rows, then digits from the keyboard or on-screen buttons
 * are appended to CurrentInput. HandleTextBoxUpdate routes each change by the box's name prefix
 * into CurrentCounting, and UpdateTotals recomputes every displayed figure. The shared Mode string
 * decides which record fields are written and shown. Enter walks focus through Priority and then
 * advances Count, Dispose and Summary in turn.
 */
using AvaloniaTools;

using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.VisualTree;
using Avalonia;

using Newtonsoft.Json.Linq;

using NP.Utilities;

using System.Collections.Generic;
using System.Linq;
using Avalonia.Threading;
using System.Threading;
using Platform;
using Platform.GUI;
using Platform.GUI.Messages;

namespace Frontoffice.GUI
{
	public partial class DrawersCountWindow : WindowHelper
	{
		/// <summary>
		/// Set by ForDrawer and sent as the first request parameter in FinalizeCount.
		/// </summary>
		public int DrawerId;

		public StackPanel CurrencyCount;
		public StackPanel SummaryCount;
		public StackPanel TotalList;
		public ScrollViewer ScrollViewer;

		public Button CountingModeButton;
		public Button DisposeModeButton;
		public Button SummaryModeButton;
		public StackPanel CurrencyDetails;

		public TextBlock DrawerName;
		public TextBox StartAmount;
		public TextBox ExpectedAmount;
		public TextBox CountingAmount;
		public TextBox DisposeAmount;
		public TextBox DifferenceAmount;
		public TextBox EndAmount;
		public TextBox GrandTotalDifference;
		
		/// <summary>
		/// Takes "COUNT", "DISPOSE" or "SUMMARY"; any value other than "COUNT" makes the key-up
		/// handlers write the dispose fields.
		/// </summary>
		public string Mode { get; set; } = "COUNT";

		/// <summary>
		/// Keyed by the coin id parsed from text box names; each record carries the coin, its
		/// counts for both modes and its amount, roll and value boxes.
		/// </summary>
		private Dictionary<int, DrawerCountRecord> CurrentCounting = new Dictionary<int, DrawerCountRecord>();
		/// <summary>
		/// Ordered coin ids used for Enter navigation and for the scroll offset; FocusFirstCoin and
		/// the mode switches read Priority[0], so it must not be empty or the indexer throws.
		/// </summary>
		private List<int> Priority = new List<int>();

		/// <summary>
		/// Target of digit, backspace and clear input; each of those returns early when it is null.
		/// </summary>
		private TextBox CurrentInput;

		public DrawersCountWindow()
		{
			InitializeComponent();
			
			CurrencyCount = FindElement<StackPanel>("CurrencyCount");
			SummaryCount = FindElement<StackPanel>("SummaryCount");
			TotalList = FindElement<StackPanel>("TotalList");
			ScrollViewer = FindElement<ScrollViewer>("ScrollViewer");

			CountingModeButton = FindElement<Button>("CountingModeButton");
			DisposeModeButton = FindElement<Button>("DisposeModeButton");
			SummaryModeButton = FindElement<Button>("SummaryModeButton");
			CurrencyDetails = FindElement<StackPanel>("CurrencyDetails");

			DrawerName = FindElement<TextBlock>("DrawerName");
			StartAmount = FindElement<TextBox>("StartAmount");
			ExpectedAmount = FindElement<TextBox>("ExpectedAmount");
			CountingAmount = FindElement<TextBox>("CountingAmount");
			DisposeAmount = FindElement<TextBox>("DisposeAmount");
			DifferenceAmount = FindElement<TextBox>("DifferenceAmount");
			EndAmount = FindElement<TextBox>("EndAmount");
			GrandTotalDifference = FindElement<TextBox>("GrandTotalDifference");

			LoadCurrencyCoins();
		}

		/// <summary>
		/// Fluent setup that returns the window itself. ExpectedAmount is filled before
		/// UpdateTotals because the difference is parsed back from that text.
		/// </summary>
		public DrawersCountWindow ForDrawer(DrawersRecord Drawer)
		{
			DrawerId = Drawer.drawer_drawerId;

			DrawerName.Text = Drawer.drawer_number;
			StartAmount.Text = CheckoutCore.Currencies.Format(Drawer.drawer_startContents, false);
			ExpectedAmount.Text = CheckoutCore.Currencies.Format(Drawer.drawer_currentContents, false);

			// Builds the summary rows before UpdateTotals runs, since UpdateTotals reads the rows
			// in TotalList.
			GenerateTotals(Drawer.drawer_totals);

			UpdateTotals();

			return this;
		}

		private void AmountTextBoxOnKeyUp(object Sender, KeyEventArgs Args)
		{
			TextBox Input = (TextBox) Sender;
			// Characters from index 6 onward are the coin id; for example "Amount12" yields 12.
			int CoinId = Input.Name.Substring(6).ParseInt();

			if(Mode == "COUNT")
				CurrentCounting[CoinId].Counted = Input.Text.ParseInt();
			else
				CurrentCounting[CoinId].Dispose = Input.Text.ParseInt();

			UpdateTotals();
		}

		private void RollTextBoxOnKeyUp(object Sender, KeyEventArgs Args)
		{
			TextBox Input = (TextBox) Sender;
			int CoinId = Input.Name.Substring(6).ParseInt();

			if(Mode == "COUNT")
				CurrentCounting[CoinId].CountedRolls = Input.Text.ParseInt();
			else
				CurrentCounting[CoinId].DisposeRolls = Input.Text.ParseInt();

			UpdateTotals();
		}

		/// <summary>
		/// Used after every switch into Count or Dispose mode.
		/// </summary>
		public void FocusFirstCoin()
		{
			CurrentCounting[Priority[0]].AmountBox.Focus();
		}

		public void CancelDrawerCount(object Sender, RoutedEventArgs Args)
		{
			// Closes with false, whereas a successful FinalizeCount closes with true.
			this.Close(false);
		}

		private void WindowInitialized(object Sender, System.EventArgs Args)
		{
			this.HandleOnScreenKeyboardInitialization(Sender, Args);
		}

		public void AddTagToInput(object Sender, RoutedEventArgs Args)
		{
			AddTextToInput(((Button) Sender).Tag.ToString());
		}

		public void AddTextToInput(string Text)
		{
			if(CurrentInput is null)
				return;

			// A null Text counts as empty, and the caret moves to the end so the next digit
			// follows the last one.
			CurrentInput.Text = (CurrentInput.Text ?? "") + Text;
			CurrentInput.CaretIndex = CurrentInput.Text.Length;

			// The whole text is parsed again on each change, so the stored count always matches
			// the box.
			HandleTextBoxUpdate();
		}

		public void BackspaceInput(object Sender, RoutedEventArgs Args)
		{
			if(CurrentInput is null)
				return;

			// An empty box is left alone and no totals update runs.
			if (CurrentInput.Text is not null && CurrentInput.Text.Length > 0)
			{
				CurrentInput.Text = CurrentInput.Text.Substring(0, CurrentInput.Text.Length - 1);

				HandleTextBoxUpdate();
			}
		}

		public void ClearInput(object Sender, RoutedEventArgs Args)
		{
			if(CurrentInput is null)
				return;

			CurrentInput.Text = null;

			HandleTextBoxUpdate();
		}

		/// <summary>
		/// For example, with Priority [5,7,9] in COUNT mode, Enter in coin 7's amount box focuses
		/// coin 9's amount box. Enter in coin 9's amount box focuses the first roll box of a "COIN"
		/// type, and each roll box moves to the next "COIN" after it. After the last roll box the
		/// window switches to Dispose mode. A total box matches neither prefix and falls straight
		/// to the mode switch.
		/// </summary>
		public async void EnterInput(object Sender, RoutedEventArgs Args)
		{
			if(CurrentInput is null)
				return;

			int CoinId = CurrentInput.Name.Substring(6).ParseInt();
			int index = Priority.IndexOf(CoinId);

			if(CurrentInput.Name.Substring(0, 5) == "Amoun")
			{
				if(index < Priority.Count - 1)
				{
					CurrentCounting[Priority[index + 1]].AmountBox.Focus();
					AutoScrollViewer();

					return;
				}

				// In Dispose mode the roll boxes are hidden, so the last amount box goes directly
				// to Summary.
				if(Mode == "COUNT")
				{
					for(int i = 0; i < Priority.Count; i++)
					{
						if(CurrentCounting[Priority[i]].Coin.coin_type == "COIN")
						{
							CurrentCounting[Priority[i]].RollBox.Focus();
							AutoScrollViewer();

							return;
						}
					}
				}
			}
			
			if(CurrentInput.Name.Substring(0, 5) == "Rolls")
			{
				for(int i = 0; i < Priority.Count; i++)
				{
					// index is the position in Priority of the coin whose roll box has focus, so
					// only later coins qualify.
					if(CurrentCounting[Priority[i]].Coin.coin_type == "COIN" && i > index)
					{
						CurrentCounting[Priority[i]].RollBox.Focus();
						AutoScrollViewer();

						return;
					}
				}
			}

			if(Mode == "COUNT")
			{
				// DisposeMode already focuses the first coin; focusing it again here also triggers
				// the scroll.
				DisposeMode(null, null);

				CurrentCounting[Priority[0]].AmountBox.Focus();
				AutoScrollViewer();
			}
			else
				SummaryMode(null, null);
		}
		
		private void AutoScrollViewer()
		{
			if(CurrentInput is null)
				return;

			int CoinId = CurrentInput.Name.Substring(6).ParseInt();
			int index = Priority.IndexOf(CoinId);
			
			// Force scroll to index position.
			ScrollViewer.Offset = new Vector(0, index * 30);
		}

		/// <summary>
		/// Each coin's value is Counted × coin_value plus CountedRolls × coin_roll. For example, 4
		/// × 0.5 plus 1 × 10 gives 12. The same formula runs on the dispose fields, and every coin
		/// adds to both running totals whatever the mode.
		/// </summary>
		private void UpdateTotals()
		{
			double total = 0;
			double total_dispose = 0;

			foreach(DrawerCountRecord dcr in CurrentCounting.Values)
			{
				double counting = (dcr.Counted * dcr.Coin.coin_value) + (dcr.CountedRolls * dcr.Coin.coin_roll);
				double disposing = (dcr.Dispose * dcr.Coin.coin_value) + (dcr.DisposeRolls * dcr.Coin.coin_roll);

				total += counting;
				total_dispose += disposing;

				if(Mode == "COUNT")
					dcr.ValueBox.Text = counting > 0 ? CheckoutCore.Currencies.Format(counting, false) : "";
				else
					dcr.ValueBox.Text = disposing > 0 ? CheckoutCore.Currencies.Format(disposing, false) : "";
			}

			// The expected amount is parsed back from its formatted text.
			double difference = total - ExpectedAmount.Text.ParseDouble();

			CountingAmount.Text = CheckoutCore.Currencies.Format(total, false);
			DisposeAmount.Text = CheckoutCore.Currencies.Format(total_dispose, false);
			DifferenceAmount.Text = CheckoutCore.Currencies.Format(difference, false);
			// Green only when the difference rounds to zero.
			DifferenceAmount.Foreground = CheckoutCore.Currencies.Round(difference) == 0 ? Brushes.Green : Brushes.Red;
			// Counted minus disposed; FinalizeCount refuses a negative result.
			EndAmount.Text = CheckoutCore.Currencies.Format(total - total_dispose, false);

			// Update summary here.
			double grand_total_difference = difference;
			// Each summary StackPanel holds its totals record in Tag and its text boxes in visual
			// order. info[0] is the entered figure, info[1] the counted display and info[3] the
			// difference.
			foreach (Control ctrl in TotalList.Children)
			{
				if(ctrl is StackPanel sp)
				{
					DrawersRecordTotals totals = (DrawersRecordTotals) sp.Tag;
					TextBox[] info = sp.GetVisualDescendants().OfType<TextBox>().ToArray();

					// This is the currency
					if(totals.total_currencyId > 0)
					{
						info[1].Text = CheckoutCore.Currencies.Format(total, false);
						info[3].Text = CheckoutCore.Currencies.Format(difference, false);
						info[3].Foreground = CheckoutCore.Currencies.Round(difference) == 0 ? Brushes.Green : Brushes.Red;
					}
					else if(totals.total_paymentMethodId > 0)
					{
						// The digits typed into info[0] go through ParseCents, the same conversion
						// FinalizeCount submits.
						double total_difference = CheckoutCore.Currencies.ParseCents(info[0].Text.ParseInt()) - totals.total_amountExpected;
						// The grand difference is the cash difference plus each payment method's
						// difference.
						grand_total_difference += total_difference;

						info[3].Text = CheckoutCore.Currencies.Format(total_difference, false);
						info[3].Foreground = CheckoutCore.Currencies.Round(total_difference) == 0 ? Brushes.Green : Brushes.Red;
					}
				}
			}

			GrandTotalDifference.Text = CheckoutCore.Currencies.Format(grand_total_difference, false);
			GrandTotalDifference.Foreground = CheckoutCore.Currencies.Round(grand_total_difference) == 0 ? Brushes.Green : Brushes.Red;
		}

		private void HandleTextBoxUpdate()
		{
			// Routes by the first five characters of the name; anything that is not "Total" or
			// "Amoun" is treated as a roll box. The handlers ignore their null Args.
			if(CurrentInput.Name.Substring(0, 5) == "Total")
				TotalAmountUpdate(CurrentInput);
			else if(CurrentInput.Name.Substring(0, 5) == "Amoun")
				AmountTextBoxOnKeyUp(CurrentInput, null);
			else 
				RollTextBoxOnKeyUp(CurrentInput, null);
		}

		// GUI
		private void CountingMode(object Sender, RoutedEventArgs Args)
		{
			Mode = "COUNT";

			CurrencyCount.IsVisible = true;
			SummaryCount.IsVisible = false;

			CountingModeButton.Classes.Add("Active");
			DisposeModeButton.Classes.Clear();
			SummaryModeButton.Classes.Clear();

			// Controls tagged "Rolls" anywhere under the ScrollViewer's parent are shown in Count
			// mode and hidden in Dispose mode.
			foreach(Control ctrl in ((Visual)ScrollViewer.Parent).GetVisualDescendants())
			{
				if(ctrl?.Tag == "Rolls")
					ctrl.IsVisible = true;
			}

			foreach(DrawerCountRecord dcr in CurrentCounting.Values)
			{
				// Reloads the boxes from this mode's stored counts, showing zero as blank. Setting
				// Text does not raise KeyUp, so the stored values stay as they are.
				dcr.AmountBox.Text = dcr.Counted == 0 ? "" : dcr.Counted.ToString();
				dcr.RollBox.Text = dcr.CountedRolls == 0 ? "" : dcr.CountedRolls.ToString();
			}

			UpdateTotals();
			FocusFirstCoin();
		}

		private void DisposeMode(object Sender, RoutedEventArgs Args)
		{
			Mode = "DISPOSE";

			CurrencyCount.IsVisible = true;
			SummaryCount.IsVisible = false;

			CountingModeButton.Classes.Clear();
			DisposeModeButton.Classes.Add("Active");
			SummaryModeButton.Classes.Clear();

			foreach(Control ctrl in ((Visual)ScrollViewer.Parent).GetVisualDescendants())
			{
				if(ctrl?.Tag == "Rolls")
					ctrl.IsVisible = false;
			}
			
			foreach(DrawerCountRecord dcr in CurrentCounting.Values)
			{
				// Shares the same boxes as Count mode and swaps in the dispose values.
				dcr.AmountBox.Text = dcr.Dispose == 0 ? "" : dcr.Dispose.ToString();
				dcr.RollBox.Text = dcr.DisposeRolls == 0 ? "" : dcr.DisposeRolls.ToString();
			}

			UpdateTotals();
			FocusFirstCoin();
		}

		public void SummaryMode(object Sender, RoutedEventArgs Args)
		{
			CurrencyCount.IsVisible = false;
			SummaryCount.IsVisible = true;

			CountingModeButton.Classes.Clear();
			DisposeModeButton.Classes.Clear();
			SummaryModeButton.Classes.Add("Active");

			// Focus goes to the second text box of the first payment-method row; if there is no
			// such row, focus is unchanged.
			Mode = "SUMMARY";

			foreach (Control ctrl in TotalList.Children)
			{
				if(ctrl is StackPanel sp)
				{
					DrawersRecordTotals totals = (DrawersRecordTotals) sp.Tag;
					TextBox[] info = sp.GetVisualDescendants().OfType<TextBox>().ToArray();

					if(totals.total_paymentMethodId > 0)
					{
						info[1].Focus();
						return;
					}
				}
			}
		}

		public async void FinalizeCount(object Sender, RoutedEventArgs Args)
		{
			// Check if the total is negative and give error if that's so: We can't count more than we're owed.
			if(EndAmount.Text.ParseDouble() < 0)
			{
				CreateWindow<Alert>()
					.WithMessage((string) this.FindResource("DrawersCount_Exception"))
					.ShowDialog(this);

				return;
			}

			JArray count_information = new JArray();
			
			// Every coin is sent, including those with all counts at zero, and each entry carries
			// both its counted and disposed figures.
			foreach(var information in CurrentCounting.Values)
			{
				JObject json = new JObject();
					json.Add("content_type", "COIN");
					json.Add("content_coinId", information.Coin.coin_coinId);
					json.Add("content_amount", information.Counted);
					json.Add("content_amountRolls", information.CountedRolls);
					json.Add("content_amountDispose", information.Dispose);
				
				count_information.Add(json);
			}

			// Create the total sums
			JArray total_information = new JArray();

			foreach(Control ctrl in TotalList.Children)
			{
				if(ctrl is StackPanel sp)
				{
					DrawersRecordTotals totals = (DrawersRecordTotals) sp.Tag;
					TextBox[] info = sp.GetVisualDescendants().OfType<TextBox>().ToArray();

					if(totals.total_paymentMethodId > 0)
					{
						JObject json = new JObject();
						
						json.Add("payment_methodId", totals.total_paymentMethodId);
						// Uses the same ParseCents conversion as UpdateTotals, so the submitted
						// value equals the one behind the displayed difference.
						json.Add("payment_counted", CheckoutCore.Currencies.ParseCents(info[0].Text.ParseInt()));

						total_information.Add(json);
					}
				}
			}

			// The parameters go positionally: drawer id, account id, coin array, payment totals
			// and the comment text.
			JToken result = await CreateWindow<AwaitAPIWindow>()
				.WithRequest(
					"finalizeDrawerCount",
					new APIParameters() 
					{
						DrawerId, 
						Receipts.CurrentAccount.account_accountId, 
						count_information, 
						total_information,
						FindElement<TextBox>("Comments").Text
					}
				)
				.WithRequestMessage(this.FindResource("DrawersCount_Loading").ToString())
				.WithExceptionMessage(this.FindResource("DrawersCount_PlatformException").ToString())
				.ShowDialog<JToken>(this);

			// An integer -1 result keeps the window open; any other result closes it with true.
			if(result.Type == JTokenType.Integer && result.ToObject<int>() == -1)
				return;

			this.Close(true);
		}

		private Control GetNextSibling(Control control)
        {
            if (control.Parent is Panel panel)
            {
                var children = panel.Children;
                var nextIndex = children.IndexOf(control) + 1;
                // nextIndex > 0 rules out a control that IndexOf did not find (-1); the method
                // returns null for the last child or for a parent that is not a Panel.
                if (nextIndex > 0 && nextIndex < children.Count)
                    return (Control)children[nextIndex];
            }
            return null;
        }

		private void TotalAmountUpdate(TextBox Input)
		{
			// A total box's formatted display is its next sibling in the same panel.
			TextBox Output = (TextBox) GetNextSibling(Input);
			Output.Text = CheckoutCore.Currencies.Format(CheckoutCore.Currencies.ParseCents(Input.Text.ParseInt()), false);

			UpdateTotals();
		}

		public void HandleKeyPressEvent(object Sender, KeyEventArgs Args)
		{
			// Marked handled up front; the default branch clears it so keys such as Tab still
			// reach normal handling.
			Args.Handled = true;

			switch(Args.Key)
			{
				// 0
				case Key.D0 or Key.NumPad0: AddTextToInput("0"); break;
				case Key.D1 or Key.NumPad1: AddTextToInput("1"); break;
				case Key.D2 or Key.NumPad2: AddTextToInput("2"); break;
				case Key.D3 or Key.NumPad3: AddTextToInput("3"); break;
				case Key.D4 or Key.NumPad4: AddTextToInput("4"); break;
				case Key.D5 or Key.NumPad5: AddTextToInput("5"); break;
				case Key.D6 or Key.NumPad6: AddTextToInput("6"); break;
				case Key.D7 or Key.NumPad7: AddTextToInput("7"); break;
				case Key.D8 or Key.NumPad8: AddTextToInput("8"); break;
				case Key.D9 or Key.NumPad9: AddTextToInput("9"); break;
				

				case Key.Enter:
					EnterInput(null, null);
					break;

				case Key.Back:
					BackspaceInput(null, null);
					break;

				// Both Escape and Delete empty the whole box instead of removing one character.
				case Key.Escape or Key.Delete:
					ClearInput(null, null);
					break;

				default: Args.Handled = false; break;
			}
		}

		private void ScrollToBottom(object sender, GotFocusEventArgs e)
		{
			// A background thread waits 100 ms and then posts the scroll to the UI thread, where
			// the controls must be touched. The offset is extent minus viewport height, so an
			// extent of 900 with a viewport of 400 scrolls to 500.
			new Thread(() => {
				Thread.Sleep(100);

				Dispatcher.UIThread.InvokeAsync(() => {
					ScrollViewer scrollViewer = FindElement<ScrollViewer>("MainScrollViewer");
					scrollViewer.Offset = new Vector(scrollViewer.Offset.X, scrollViewer.Extent.Height - scrollViewer.Viewport.Height);
				}, DispatcherPriority.Normal);
			}).Start();
		}
	}
}
