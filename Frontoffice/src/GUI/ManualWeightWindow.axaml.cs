/*
 * Collects a weight for an article sold by weight and returns it as the window's dialog result;
 * the weight is typed as whole thousandths on a keypad or the keyboard. ForArticle fills the
 * description, a price label for the article's presentation quantity and its sale price at the
 * chosen price level, and stores the contents unit. Digit keys append to the shared CurrentInput
 * string, Backspace trims it, and Space or Delete clear it; each change redraws the weight.
 * ContinueWeight refuses a zero weight and otherwise closes with the weight in whole units, while
 * cancelling closes with null.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using AvaloniaTools;
using CheckoutCore.DAO;
using Material.Icons;
using Material.Icons.Avalonia;

namespace Frontoffice.GUI
{
    /// <summary>
    /// Tool for handling sale input for manual weights
    /// </summary>
    public partial class ManualWeightWindow : WindowHelper
    {
        /// <summary>
        /// Digits typed so far, read as thousandths of the contents unit.
        /// </summary>
        public string CurrentInput = "";
        /// <summary>
        /// Unit text appended to every weight shown. It is set only in ForArticle, so before that
        /// the weight shows without a unit.
        /// </summary>
        private string ContentUnit;

        private TextBox Article;
        private TextBlock SalePriceLabel;
        private TextBox SalePrice;
        private TextBox Weight;

        /// <summary>
        /// Create a window
        /// </summary>
        public ManualWeightWindow()
        {
            InitializeComponent();

            Article = FindElement<TextBox>("Article");
            SalePriceLabel = FindElement<TextBlock>("SalePriceLabel");
            SalePrice = FindElement<TextBox>("SalePrice");
            Weight = FindElement<TextBox>("Weight");
        }

        /// <summary>
        /// Initialize a window with an article
        /// </summary>
        /// <param name="RequestedArticle"></param>
        /// <param name="Pricelevel"></param>
        /// <returns></returns>
        public ManualWeightWindow ForArticle(ArticlesDAO RequestedArticle, int Pricelevel)
        {
            // The presentation unit supplies the short unit text for the label and the ratio used
            // in the price below.
            ArticleUnitsDAO PresentationUnit = CheckoutCore.ArticleUnits.FetchUnit(RequestedArticle.article_weightPresentationContentsUnitId);
            // A ratio of 0 is treated as 1, so the presentation price is not multiplied down to
            // zero.
            PresentationUnit.unit_ratio = PresentationUnit.unit_ratio == 0 ? 1 : PresentationUnit.unit_ratio;

            ContentUnit = RequestedArticle.article_contentsUnit;
            Article.Text = RequestedArticle.article_description;
            // The %1 in the label becomes the presentation quantity and its unit, naming the
            // quantity that the sale price below is for.
            SalePriceLabel.Text = this.FindResource("Weight_SalePrice").ToString().Replace("%1", RequestedArticle.article_weightPresentationContents.ToString() + " " + PresentationUnit.unit_short);

            // The factor applied to the article price: for example, calculated main contents 1,
            // ratio 0.001 and presentation contents 100 give 1 * 0.001 * 100 = 0.1, so a price
            // level of 12.00 shows 1.20.
            double PresentationContents = ((RequestedArticle.article_mainContentsCalculated * PresentationUnit.unit_ratio) * RequestedArticle.article_weightPresentationContents);
            // Price levels 1 to 10 pick the matching article price; any other level leaves
            // SalePrice as it was.
            switch (Pricelevel)
            {
                case 1: SalePrice.Text = CheckoutCore.Currencies.Format(RequestedArticle.article_pricelevel1 * PresentationContents); break;
                case 2: SalePrice.Text = CheckoutCore.Currencies.Format(RequestedArticle.article_pricelevel2 * PresentationContents); break;
                case 3: SalePrice.Text = CheckoutCore.Currencies.Format(RequestedArticle.article_pricelevel3 * PresentationContents); break;
                case 4: SalePrice.Text = CheckoutCore.Currencies.Format(RequestedArticle.article_pricelevel4 * PresentationContents); break;
                case 5: SalePrice.Text = CheckoutCore.Currencies.Format(RequestedArticle.article_pricelevel5 * PresentationContents); break;
                case 6: SalePrice.Text = CheckoutCore.Currencies.Format(RequestedArticle.article_pricelevel6 * PresentationContents); break;
                case 7: SalePrice.Text = CheckoutCore.Currencies.Format(RequestedArticle.article_pricelevel7 * PresentationContents); break;
                case 8: SalePrice.Text = CheckoutCore.Currencies.Format(RequestedArticle.article_pricelevel8 * PresentationContents); break;
                case 9: SalePrice.Text = CheckoutCore.Currencies.Format(RequestedArticle.article_pricelevel9 * PresentationContents); break;
                case 10: SalePrice.Text = CheckoutCore.Currencies.Format(RequestedArticle.article_pricelevel10 * PresentationContents); break;
            }

            // The display starts at zero with three decimals, the same format UpdateWeightAmount
            // uses.
            Weight.Text = "0.000 " + ContentUnit;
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
            // Each change to the input redraws the weight at once.
            UpdateWeightAmount();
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
                UpdateWeightAmount();
            }
        }

        /// <summary>
        /// Clear the input
        /// </summary>
        /// <param name="Sender"></param>
        /// <param name="Args"></param>
        public void ClearInput(object Sender, RoutedEventArgs Args)
        {
            // The cleared input is an empty string handed to Parsers, so the weight shown then
            // depends on how it treats empty input.
            CurrentInput = "";
            UpdateWeightAmount();
        }

        /// <summary>
        /// Continue the weight
        /// </summary>
        /// <param name="Sender"></param>
        /// <param name="Args"></param>
        public async void EnterInput(object Sender, RoutedEventArgs Args)
        {
            // Keyboard Enter and the on-screen enter button share the zero check in
            // ContinueWeight.
            ContinueWeight(null, null);
        }

        /// <summary>
        /// Update the weight textbox
        /// </summary>
        private void UpdateWeightAmount()
        {
            // Typing "1250" shows 1.250 followed by the unit; the fixed format always shows three
            // decimals.
            Weight.Text = GetWeightAmount().ToString("0.000") + " " + ContentUnit;
        }

        /// <summary>
        /// Create an double of the current input (which is the weight in thousandths)
        /// </summary>
        /// <returns></returns>
        private double GetWeightAmount() => Parsers.ParseDouble(CurrentInput) / 1000;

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
        /// Continue the weight
        /// </summary>
        public void ContinueWeight(object Sender, RoutedEventArgs Args)
        {
            // Weight in whole units of the contents unit: input "250" gives 0.25.
            double Weight = GetWeightAmount();

            // No weight is not allowed
            if (Weight == 0)
            {
                // The alert leaves the window open and the typed digits untouched, so the user can
                // correct them.
                WindowHelper.CreateWindow<Platform.GUI.Messages.Alert>()
                    .WithMessage(this.FindResource("Weight_Exception").ToString())
                    .ShowDialog(this);
                return;
            }

            // The dialog result is the converted weight, not the thousandths typed.
            Close(Weight);
        }

        /// <summary>
        /// Cancel the weight and exit the window
        /// </summary>
        /// <param name="Sender"></param>
        /// <param name="Args"></param>
        public void CancelWeight(object Sender, RoutedEventArgs Args)
        {
            // A null result tells the caller that no weight was given.
            Close(null);
        }
    }
}
