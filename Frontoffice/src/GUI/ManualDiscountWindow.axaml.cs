/*
 * Collects a manual discount for one sale line or for the whole order, from an on-screen keypad or
 * the keyboard, and returns it as the window's dialog result. A setup call fills the labels and
 * the base amount CalculateFrom: Initialize for a line, InitializeForOrderDiscount for the order.
 * Percentage or Amount then picks how the typed digits are read. Every key or button appends to,
 * trims or clears the shared CurrentInput string and then redraws the discount and the new price.
 * ContinueManualDiscount checks the input against 100 %, the base amount and any department cap
 * before closing with the percentage or the amount; cancelling closes with null.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using AvaloniaTools;
using CheckoutCore.DAO;
using Material.Icons;
using Material.Icons.Avalonia;
using System;

namespace Frontoffice.GUI
{
    /// <summary>
    /// Tool for handling sale input for manual discounts
    /// </summary>
    public partial class ManualDiscountWindow : WindowHelper
    {
        /// <summary>
        /// Raw digits typed so far, and the only input state; each time it is read it is taken as a
        /// percentage or as an amount, depending on DiscountMode.
        /// </summary>
        public string CurrentInput = "";
        /// <summary>
        /// Holds either "PERCENTAGE" or "AMOUNT", compared as plain strings in UpdateDiscountAmount
        /// and ContinueManualDiscount; it stays percentage unless Amount() is called.
        /// </summary>
        private string DiscountMode = "PERCENTAGE";
        /// <summary>
        /// Stays null for order discounts, which turns the department cap check in
        /// ContinueManualDiscount off.
        /// </summary>
        private DepartmentsDAO Department;

        private TextBox Description;
        private StackPanel ContentsLayer;
        private TextBox Contents;
        private TextBox SalePrice;
        private TextBox Discount;
        private TextBox NewPrice;

        /// <summary>
        /// Base amount the discount is taken from, set by whichever setup method was called; both
        /// the new price and the amount limit are computed against it.
        /// </summary>
        private double CalculateFrom;

        /// <summary>
        /// Create a window
        /// </summary>
        public ManualDiscountWindow()
        {
            // Controls are looked up by name once InitializeComponent has loaded the layout, so
            // these names must match the markup.
            InitializeComponent();

            Description = FindElement<TextBox>("Description");
            ContentsLayer = FindElement<StackPanel>("ContentsLayer");
            Contents = FindElement<TextBox>("Contents");
            SalePrice = FindElement<TextBox>("SalePrice");
            Discount = FindElement<TextBox>("Discount");
            NewPrice = FindElement<TextBox>("NewPrice");
        }

        /// <summary>
        /// Initialize a window with a sale line
        /// </summary>
        /// <param name="DepartmentId"></param>
        /// <param name="DescriptionText"></param>
        /// <param name="ContentsText"></param>
        /// <param name="CurrentSale"></param>
        /// <returns></returns>
        public ManualDiscountWindow Initialize(int DepartmentId, string DescriptionText, string ContentsText, double CurrentSale)
        {
            Description.Text = DescriptionText;

            // The contents row is shown only when a non-empty contents text was given.
            ContentsLayer.IsVisible = ContentsText != "";
            Contents.Text = ContentsText;
            SalePrice.Text = CheckoutCore.Currencies.Format(CurrentSale);
            // No digits are typed yet, so the new price starts equal to the current sale price.
            NewPrice.Text = CheckoutCore.Currencies.Format(CurrentSale);

            CalculateFrom = CurrentSale;
            // The department is fetched here so that its maximum percentage can be checked when
            // the discount is confirmed.
            Department = CheckoutCore.Departments.FetchDepartment(DepartmentId);

            return this;
        }

        /// <summary>
        /// Initialize for a discount on the order
        /// </summary>
        /// <param name="GrossAmount"></param>
        /// <returns></returns>
        public ManualDiscountWindow InitializeForOrderDiscount(double GrossAmount)
        {
            // The description comes from the window's resources instead of a sale line. Department
            // is not set here, so no department cap applies to order discounts.
            Description.Text = this.FindResource("ManualDiscount_DescriptionOrder").ToString();
            ContentsLayer.IsVisible = false;

            SalePrice.Text = CheckoutCore.Currencies.Format(GrossAmount);
            NewPrice.Text = CheckoutCore.Currencies.Format(GrossAmount);

            CalculateFrom = GrossAmount;

            return this;
        }

        /// <summary>
        /// Switch between discount modes
        /// </summary>
        /// <returns></returns>
        public ManualDiscountWindow Percentage()
        {
            // Only the mode and the Discount display are reset here. CurrentInput and NewPrice
            // keep their values until the next key press recomputes them under the new mode.
            DiscountMode = "PERCENTAGE";
            Discount.Text = "0 %";
            return this;
        }

        /// <summary>
        /// Switch between discount modes
        /// </summary>
        /// <returns></returns>
        public ManualDiscountWindow Amount()
        {
            // From the next update on, the same typed digits are read as a currency amount instead
            // of a percentage.
            DiscountMode = "AMOUNT";
            Discount.Text = CheckoutCore.Currencies.Format(0);
            return this;
        }

        /// <summary>
        /// Append the tag of the pressed button to the input
        /// </summary>
        /// <param name="Sender"></param>
        /// <param name="Args"></param>
        private void AddTagToInput(object Sender, RoutedEventArgs Args)
        {
            // Each keypad button carries its digit in Tag, so one handler serves all of them; a
            // button whose Tag is null would throw here.
            AddTextToInput(((Button)Sender).Tag.ToString());
        }

        /// <summary>
        /// Append a number to the input
        /// </summary>
        /// <param name="Text"></param>
        private void AddTextToInput(string Text)
        {
            CurrentInput += Text;
            // Every change to the input redraws the discount and the new price, so both follow
            // each keystroke.
            UpdateDiscountAmount();
        }

        /// <summary>
        /// Remove last number to the input
        /// </summary>
        private void BackspaceInput(object Sender, RoutedEventArgs Args)
        {
            // Backspace on an empty input does nothing, not even a redraw.
            if (CurrentInput.Length > 0)
            {
                CurrentInput = CurrentInput.Substring(0, CurrentInput.Length - 1);
                UpdateDiscountAmount();
            }
        }

        /// <summary>
        /// Clear the input
        /// </summary>
        /// <param name="Sender"></param>
        /// <param name="Args"></param>
        private void ClearInput(object Sender, RoutedEventArgs Args)
        {
            // The cleared input is an empty string handed to the parsers, so what the displays
            // show then depends on how Parsers treats empty input.
            CurrentInput = "";
            UpdateDiscountAmount();
        }

        /// <summary>
        /// Continue manual discount
        /// </summary>
        /// <param name="Sender"></param>
        /// <param name="Args"></param>
        private async void EnterInput(object Sender, RoutedEventArgs Args)
        {
            // Keyboard Enter and the on-screen enter button share the same checks in
            // ContinueManualDiscount.
            ContinueManualDiscount(null, null);
        }

        /// <summary>
        /// Update the discount textbox
        /// </summary>
        private void UpdateDiscountAmount()
        {
            if (DiscountMode == "PERCENTAGE")
            {
                Discount.Text = GetDiscountPercentage() + " %";
                // Percentage of the base: with CalculateFrom 20 and input "15", the new price is
                // 20 - (20 / 100) * 15 = 20 - 3 = 17.
                NewPrice.Text = CheckoutCore.Currencies.Format(CalculateFrom - ((CalculateFrom / 100) * GetDiscountPercentage()));
            }
            else
            {
                Discount.Text = CheckoutCore.Currencies.Format(GetDiscountAmount());
                // The parsed amount is subtracted directly, so the new price shown can drop below
                // zero until ContinueManualDiscount rejects the input.
                NewPrice.Text = CheckoutCore.Currencies.Format(CalculateFrom - GetDiscountAmount());
            }
        }

        /// <summary>
        /// Create an double of the current input (which is purely amount)
        /// </summary>
        /// <returns></returns>
        private double GetDiscountAmount() => CheckoutCore.Currencies.ParseCents(Parsers.ParseInt(CurrentInput));

        /// <summary>
        /// Create an double of the current input (which is a percentage)
        /// </summary>
        /// <returns></returns>
        private double GetDiscountPercentage() => Parsers.ParseDouble(CurrentInput);

        /// <summary>
        /// Handle pressed keys
        /// </summary>
        /// <param name="Sender"></param>
        /// <param name="Args"></param>
        public void HandleKeyPressEvent(object Sender, KeyEventArgs Args)
        {
            // Handled is set first and undone only in the default branch, so the keys listed here
            // stop routing while every other key keeps bubbling to other handlers.
            Args.Handled = true;
            switch (Args.Key)
            {
                // Top-row and numpad digits add the same character.
                case Key.D0:
                case Key.NumPad0:
                    AddTextToInput("0");
                    break;
                case Key.D1:
                case Key.NumPad1:
                    AddTextToInput("1");
                    break;
                case Key.D2:
                case Key.NumPad2:
                    AddTextToInput("2");
                    break;
                case Key.D3:
                case Key.NumPad3:
                    AddTextToInput("3");
                    break;
                case Key.D4:
                case Key.NumPad4:
                    AddTextToInput("4");
                    break;
                case Key.D5:
                case Key.NumPad5:
                    AddTextToInput("5");
                    break;
                case Key.D6:
                case Key.NumPad6:
                    AddTextToInput("6");
                    break;
                case Key.D7:
                case Key.NumPad7:
                    AddTextToInput("7");
                    break;
                case Key.D8:
                case Key.NumPad8:
                    AddTextToInput("8");
                    break;
                case Key.D9:
                case Key.NumPad9:
                    AddTextToInput("9");
                    break;
                // Enter confirms, Backspace removes one digit, and Space and Delete both clear the
                // whole input.
                case Key.Enter:
                    EnterInput(null, null);
                    break;
                case Key.Back:
                    BackspaceInput(null, null);
                    break;
                case Key.Space:
                case Key.Delete:
                    ClearInput(null, null);
                    break;
                default:
                    Args.Handled = false;
                    break;
            }
        }

        /// <summary>
        /// Continue the discount
        /// </summary>
        public void ContinueManualDiscount(object Sender, RoutedEventArgs Args)
        {
            // A percentage above 100 is rejected with an alert and the window stays open with the
            // input kept; exactly 100 passes.
            if (DiscountMode == "PERCENTAGE" && GetDiscountPercentage() > 100)
            {
                WindowHelper.CreateWindow<Platform.GUI.Messages.Alert>()
                    .WithMessage(this.FindResource("ManualDiscount_Percentage100").ToString())
                    .ShowDialog(this);
                return;
            }

            // In amount mode the discount may equal but not exceed the base amount, so the price
            // can reach zero but never go negative.
            if (DiscountMode == "AMOUNT" && GetDiscountAmount() > CalculateFrom)
            {
                WindowHelper.CreateWindow<Platform.GUI.Messages.Alert>()
                    .WithMessage(this.FindResource("ManualDiscount_Amount100").ToString())
                    .ShowDialog(this);
                return;
            }

            // The percentage is computed in both modes, then replaced in amount mode, so the
            // department check below always compares a percentage.
            int DiscountPercentage = int.Parse(GetDiscountPercentage().ToString());
            if (DiscountMode == "AMOUNT")
            {
                // The amount is expressed as a percentage of the base and truncated by the int
                // cast: 4.99 off 20 gives 24.95, which becomes 24.
                DiscountPercentage = (int)(GetDiscountAmount() / CalculateFrom * 100);
            }

            // The cap applies only when a department was found and its maximum is above zero, so a
            // maximum of 0 means no cap. The alert text has %1 replaced with that maximum.
            if (Department != null && DiscountPercentage > Department.department_maxPercentageDiscount && Department.department_maxPercentageDiscount > 0)
            {
                WindowHelper.CreateWindow<Platform.GUI.Messages.Alert>()
                    .WithMessage(this.FindResource("ManualDiscount_PercentageDepartment").ToString().Replace("%1", Department.department_maxPercentageDiscount.ToString()))
                    .ShowDialog(this);
                return;
            }

            // The dialog result is the raw percentage or the discount amount, not the new price,
            // so it is read according to the mode that was set.
            Close(DiscountMode == "PERCENTAGE" ? GetDiscountPercentage() : GetDiscountAmount());
        }

        /// <summary>
        /// Cancel the discount and exit the window
        /// </summary>
        /// <param name="Sender"></param>
        /// <param name="Args"></param>
        public void CancelOpenPrice(object Sender, RoutedEventArgs Args)
        {
            // A null result tells the caller that no discount was given.
            Close(null);
        }
    }
}
