/*
 * Collects a price typed on a keypad or the keyboard and returns it as the window's dialog result,
 * for a manual price, an article with an open price or a payment method amount. One of
 * AsManualPrice, ForArticle or ForPaymentMethod sets up the labels. For payment methods,
 * WithAmount then shows the amount due; it must come after ForPaymentMethod because it reads the
 * stored method. Digit keys append to the shared CurrentInput string, and every change redraws the
 * open price. ContinueOpenPrice rejects zero and, for payment methods with rounding, any amount
 * that is not already rounded; cancelling closes with null.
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
    /// Tool for handling sale input for open prices
    /// </summary>
    public partial class OpenPriceWindow : WindowHelper
    {
        /// <summary>
        /// Digits typed so far; they are parsed as one integer and passed to Currencies.ParseCents
        /// to get the amount.
        /// </summary>
        public string CurrentInput = "";
        private bool ManualMode { get; set; }
        private bool PaymentMode { get; set; }
        /// <summary>
        /// Stays null unless ForPaymentMethod was called; ContinueOpenPrice uses that to decide
        /// whether the rounding rule applies.
        /// </summary>
        private PaymentMethodsDAO CurrentPaymentMethod;

        private TextBox Article;
        private TextBox Contents;
        private TextBox SalePrice;
        private TextBox ReceiptAmount;
        private TextBox OpenPrice;

        /// <summary>
        /// Create a window
        /// </summary>
        public OpenPriceWindow()
        {
            InitializeComponent();

            // Controls are looked up by name once InitializeComponent has loaded the layout, so
            // these names must match the markup.
            Article = FindElement<TextBox>("Article");
            Contents = FindElement<TextBox>("Contents");
            SalePrice = FindElement<TextBox>("SalePrice");
            ReceiptAmount = FindElement<TextBox>("ReceiptAmount");
            OpenPrice = FindElement<TextBox>("OpenPrice");
        }

        /// <summary>
        /// Initialize a window as manual price
        /// </summary>
        /// <param name="Description"></param>
        /// <returns></returns>
        public OpenPriceWindow AsManualPrice(string Description)
        {
            // Only the description and a zero open price are shown; the article fields stay empty.
            ManualMode = true;
            Article.Text = Description;
            OpenPrice.Text = CheckoutCore.Currencies.Format(0);
            return this;
        }

        /// <summary>
        /// Initialize a window with an article
        /// </summary>
        /// <param name="RequestedArticle"></param>
        /// <param name="Pricelevel"></param>
        /// <returns></returns>
        public OpenPriceWindow ForArticle(ArticlesDAO RequestedArticle, int Pricelevel)
        {
            Article.Text = RequestedArticle.article_description;
            // With a box (article_boxId above 0), the text reads box / package, then box contents
            // x contents, then unit; otherwise it reads package, contents and unit. Trim removes
            // the outer spaces left when the package or unit is empty.
            Contents.Text = (RequestedArticle.article_boxId > 0 ? RequestedArticle.article_box + " / " + RequestedArticle.article_package + " " + RequestedArticle.article_boxContents + "x" + RequestedArticle.article_contents + " " + RequestedArticle.article_contentsUnit : RequestedArticle.article_package + " " + RequestedArticle.article_contents + " " + RequestedArticle.article_contentsUnit).Trim();
            
            // Price levels 1 to 10 pick the matching article price; any other level leaves
            // SalePrice as it was.
            switch(Pricelevel)
            {
                case 1: SalePrice.Text = CheckoutCore.Currencies.Format(RequestedArticle.article_pricelevel1); break;
                case 2: SalePrice.Text = CheckoutCore.Currencies.Format(RequestedArticle.article_pricelevel2); break;
                case 3: SalePrice.Text = CheckoutCore.Currencies.Format(RequestedArticle.article_pricelevel3); break;
                case 4: SalePrice.Text = CheckoutCore.Currencies.Format(RequestedArticle.article_pricelevel4); break;
                case 5: SalePrice.Text = CheckoutCore.Currencies.Format(RequestedArticle.article_pricelevel5); break;
                case 6: SalePrice.Text = CheckoutCore.Currencies.Format(RequestedArticle.article_pricelevel6); break;
                case 7: SalePrice.Text = CheckoutCore.Currencies.Format(RequestedArticle.article_pricelevel7); break;
                case 8: SalePrice.Text = CheckoutCore.Currencies.Format(RequestedArticle.article_pricelevel8); break;
                case 9: SalePrice.Text = CheckoutCore.Currencies.Format(RequestedArticle.article_pricelevel9); break;
                case 10: SalePrice.Text = CheckoutCore.Currencies.Format(RequestedArticle.article_pricelevel10); break;
            }
            
            // The typed price starts at zero. SalePrice is only displayed and never feeds the
            // returned amount.
            OpenPrice.Text = CheckoutCore.Currencies.Format(0);
            return this;
        }

        /// <summary>
        /// Initialize a window with an paymentmethod
        /// </summary>
        /// <param name="Method"></param>
        /// <returns></returns>
        public OpenPriceWindow ForPaymentMethod(PaymentMethodsDAO Method)
        {
            // Storing the method is what lets WithAmount and the rounding check in
            // ContinueOpenPrice work.
            CurrentPaymentMethod = Method;
            ManualMode = true;
            PaymentMode = true;

            Article.Text = Method.method_description;
            OpenPrice.Text = CheckoutCore.Currencies.Format(0);
            return this;
        }

        /// <summary>
        /// Set the amount in the window
        /// </summary>
        /// <param name="Amount"></param>
        /// <param name="AmountRounded"></param>
        /// <returns></returns>
        public OpenPriceWindow WithAmount(double Amount, double AmountRounded)
        {
            // Methods flagged "Y" for rounding show the rounded amount due instead of the exact
            // one. Calling this before ForPaymentMethod would dereference a null method.
            ReceiptAmount.Text = CheckoutCore.Currencies.Format(CurrentPaymentMethod.method_roundingApply == "Y" ? AmountRounded : Amount);
            return this;
        }

        /// <summary>
        /// Append the tag of the pressed button to the input
        /// </summary>
        /// <param name="Sender"></param>
        /// <param name="Args"></param>
        public void AddTagToInput(object Sender, RoutedEventArgs Args)
        {
            // Each keypad button carries its digit in Tag, so one handler serves all of them; a
            // button whose Tag is null would throw here.
            AddTextToInput(((Button)Sender).Tag.ToString());
        }

        /// <summary>
        /// Append a number to the input
        /// </summary>
        /// <param name="Text"></param>
        public void AddTextToInput(string Text)
        {
            CurrentInput += Text;
            // Each change to the input redraws the open price at once.
            UpdateOpenPriceAmount();
        }

        /// <summary>
        /// Remove last number to the input
        /// </summary>
        public void BackspaceInput(object Sender, RoutedEventArgs Args)
        {
            // Backspace on an empty input does nothing, not even a redraw.
            if (CurrentInput.Length > 0)
            {
                CurrentInput = CurrentInput.Substring(0, CurrentInput.Length - 1);
                UpdateOpenPriceAmount();
            }
        }

        /// <summary>
        /// Clear the input
        /// </summary>
        /// <param name="Sender"></param>
        /// <param name="Args"></param>
        public void ClearInput(object Sender, RoutedEventArgs Args)
        {
            // The cleared input is an empty string handed to the parsers, so the amount shown then
            // depends on how they treat empty input.
            CurrentInput = "";
            UpdateOpenPriceAmount();
        }

        /// <summary>
        /// Continue the open price
        /// </summary>
        /// <param name="Sender"></param>
        /// <param name="Args"></param>
        public async void EnterInput(object Sender, RoutedEventArgs Args)
        {
            // Keyboard Enter and the on-screen enter button share the checks in ContinueOpenPrice.
            ContinueOpenPrice(null, null);
        }

        /// <summary>
        /// Update the open price textbox
        /// </summary>
        public void UpdateOpenPriceAmount()
        {
            // The display is rebuilt from CurrentInput each time, so it always shows the parsed
            // input as a formatted amount.
            OpenPrice.Text = CheckoutCore.Currencies.Format(GetOpenPriceAmount());
        }

        /// <summary>
        /// Create an double of the current input (which is purely amount)
        /// </summary>
        /// <returns></returns>
        public double GetOpenPriceAmount()
        {
            // The digits are parsed as a single integer, and ParseCents turns that integer into
            // the amount that is both displayed and returned.
            return CheckoutCore.Currencies.ParseCents(Parsers.ParseInt(CurrentInput));
        }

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
        /// Continue the openprice
        /// </summary>
        public void ContinueOpenPrice(object Sender, RoutedEventArgs Args)
        {
            // The amount is read once and used for both checks and for the result.
            double Amount = GetOpenPriceAmount();

            // No amount is not allowed
            if (Amount == 0)
            {
                // After this alert the window stays open with the input unchanged.
                WindowHelper.CreateWindow<Platform.GUI.Messages.Alert>()
                    .WithMessage(this.FindResource("OpenPrice_Exception").ToString())
                    .ShowDialog(this);
                return;
            }

            // Exception for payment method amount rounding
            if (CurrentPaymentMethod != null)
            {
                // For methods that round, the typed amount must already equal its own rounding in
                // the method's currency. Otherwise the alert is shown and the input is cleared, so
                // a new amount has to be typed.
                if (CurrentPaymentMethod.method_roundingApply == "Y" && Amount != CheckoutCore.Currencies.Rounding(Amount, CurrentPaymentMethod.method_currencyId))
                {
                    WindowHelper.CreateWindow<Platform.GUI.Messages.Alert>()
                        .WithMessage(this.FindResource("InputRule_ExceptionPaymentAmountRounding").ToString())
                        .ShowDialog(this);
                    ClearInput(null, null);
                    return;
                }
            }

            // The dialog result is the amount itself, as a double.
            Close(Amount);
        }

        /// <summary>
        /// Cancel the open price and exit the window
        /// </summary>
        /// <param name="Sender"></param>
        /// <param name="Args"></param>
        public void CancelOpenPrice(object Sender, RoutedEventArgs Args)
        {
            // A null result tells the caller that no price was given.
            Close(null);
        }
    }
}
