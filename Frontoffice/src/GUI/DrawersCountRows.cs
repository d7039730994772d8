using System.Collections.Generic;
using Avalonia.Controls;
using Avalonia.Layout;
using CheckoutCore;
using CheckoutCore.DAO;

namespace Frontoffice.GUI
{
	/// <summary>
	/// The rows of the drawer count: one per coin or note of the default currency (in
	/// CurrencyDetails) and one per expected total (in TotalList).
	/// </summary>
	public partial class DrawersCountWindow
	{
		/// <summary>
		/// A row per coin: its name, the count box "Amount&lt;coinId&gt;", the rolls box
		/// "Rolls_&lt;coinId&gt;" (coins only, Tag Rolls) and the value. Priority follows the rows.
		/// </summary>
		private void LoadCurrencyCoins()
		{
			foreach (CurrenciesCoinsDAO Coin in Currencies.GetCoins())
			{
				DrawerCountRecord Record = new DrawerCountRecord
				{
					Coin = Coin,
					AmountBox = InputBox("Amount" + Coin.coin_coinId),
					RollBox = InputBox("Rolls_" + Coin.coin_coinId),
					ValueBox = new TextBox { IsReadOnly = true, Focusable = false, Width = 120 }
				};
				Record.AmountBox.KeyUp += AmountTextBoxOnKeyUp;
				Record.RollBox.KeyUp += RollTextBoxOnKeyUp;
				// Only coins come in rolls; the mode buttons show and hide the boxes tagged Rolls.
				Record.RollBox.IsVisible = Coin.coin_type == "COIN";
				Record.RollBox.Tag = Coin.coin_type == "COIN" ? "Rolls" : null;

				StackPanel Row = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 5, Height = 30 };
				Row.Children.Add(new TextBlock { Text = Coin.coin_description, Width = 150, VerticalAlignment = VerticalAlignment.Center });
				Row.Children.Add(Record.AmountBox);
				Row.Children.Add(Record.RollBox);
				Row.Children.Add(Record.ValueBox);
				CurrencyDetails.Children.Add(Row);

				CurrentCounting[Coin.coin_coinId] = Record;
				Priority.Add(Coin.coin_coinId);
			}
		}

		/// <summary>
		/// A row per expected total (Tag = the total): [0] the typed digits "Total&lt;n&gt;"
		/// (hidden), [1] what is counted, [2] what is expected, [3] the difference. A payment
		/// method's counted box takes the keypad into its digits; the currency's row is counted
		/// with the coins.
		/// </summary>
		private void GenerateTotals(List<DrawersRecordTotals> Totals)
		{
			TotalList.Children.Clear();
			for (int Idx = 0; Idx < Totals.Count; Idx++)
			{
				DrawersRecordTotals Total = Totals[Idx];
				string Label = Total.total_paymentMethodId > 0 ? PaymentMethods.FetchMethod(Total.total_paymentMethodId).method_description : Currencies.GetCurrency().currency_description;

				TextBox Input = InputBox("Total" + Idx);
				Input.IsVisible = false;
				TextBox Counted = new TextBox { IsReadOnly = true, Focusable = Total.total_paymentMethodId > 0, Width = 120 };
				Counted.GotFocus += (Sender, Args) => CurrentInput = Input;

				StackPanel Row = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 5, Tag = Total };
				Row.Children.Add(new TextBlock { Text = Label, Width = 150, VerticalAlignment = VerticalAlignment.Center });
				Row.Children.Add(Input);
				Row.Children.Add(Counted);
				Row.Children.Add(new TextBox { IsReadOnly = true, Focusable = false, Width = 120, Text = Currencies.Format(Total.total_amountExpected, false) });
				Row.Children.Add(new TextBox { IsReadOnly = true, Focusable = false, Width = 120 });
				TotalList.Children.Add(Row);
			}
		}

		/// <summary>
		/// A digit box that becomes the keypad's target when it gets the focus; keys reach it
		/// through the window's key handler only.
		/// </summary>
		private TextBox InputBox(string Name)
		{
			TextBox Box = new TextBox { Name = Name, Width = 100, IsReadOnly = true };
			Box.GotFocus += (Sender, Args) => CurrentInput = Box;
			return Box;
		}
	}
}
