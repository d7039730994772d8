/*
 * Customer-facing display window. Its three styled properties, the display state, whether article
 * images show and whether a logo exists, are Avalonia properties that styles and bindings can
 * react to. WithConfiguration applies the colour, receipt columns, logo and company name from a
 * POS configuration and the location. DisplayReceipt then switches between Welcome and Receipt and
 * loads the order lines, and HandleSelectedReceiptLine mirrors the selected line, showing its
 * article image.
 */
using AvaloniaTools;
using CheckoutCore;
using CheckoutCore.DAO;
using Frontoffice.GUI.Theme;
using Avalonia.Controls;
using Avalonia;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using Avalonia.VisualTree;
using System.Threading.Tasks;
using System;
using System.Linq;

namespace Frontoffice.GUI;

public class CustomerDisplayWindow : WindowHelper
{
    public static readonly StyledProperty<CustomerDisplayStates> CustomerDisplayStateProperty =
    AvaloniaProperty.Register<CustomerDisplayWindow, CustomerDisplayStates>(nameof(CustomerDisplayState));

    public CustomerDisplayStates CustomerDisplayState
    {
        get { return GetValue(CustomerDisplayStateProperty); }
        set { SetValue(CustomerDisplayStateProperty, value); }
    }

    public static readonly StyledProperty<bool> ShowArticleImagesProperty =
AvaloniaProperty.Register<CustomerDisplayWindow, bool>(nameof(ShowArticleImages));

    public bool ShowArticleImages
    {
        get { return GetValue(ShowArticleImagesProperty); }
        set { SetValue(ShowArticleImagesProperty, value); }
    }

    public static readonly StyledProperty<bool> HasLogoProperty =
AvaloniaProperty.Register<CustomerDisplayWindow, bool>(nameof(HasLogo));

    public bool HasLogo
    {
        get { return GetValue(HasLogoProperty); }
        set { SetValue(HasLogoProperty, value); }
    }

    // Find receipt lines
    ThemeReceipt ReceiptLines;
    Image ArticleImage;

    public CustomerDisplayWindow()
    {
        InitializeComponent();

        ReceiptLines = FindElement<ThemeReceipt>("ReceiptLines");
        // Unlike FindElement, Find leaves null when the element is absent, and WithConfiguration
        // checks for that before enabling article images.
        ArticleImage = this.Find<Image>("ArticleImage");
    }

    private void InitializeComponent()
    {
        AvaloniaXamlLoader.Load(this);
    }

    public CustomerDisplayWindow WithConfiguration(POSConfigurationsDAO Configuration)
    {
        //Hack to remove existing resource:
        if (Resources.ContainsKey("CustomerDisplayColor"))
            Resources.Remove("CustomerDisplayColor");
        // Any earlier brush is removed first, because adding an existing key to the resource
        // dictionary throws.
        Resources.Add("CustomerDisplayColor", SolidColorBrush.Parse(Configuration.config_customerDisplayDefaultColor));

        ReceiptLines.UpdateReceiptColumns(Configuration.config_interfaceReceiptColumns.ToArray());
        HasLogo = Configuration.config_customerDisplayDefaultLogoStorageId > 0;

        if(HasLogo)
        {
            Console.WriteLine(Configuration.config_customerDisplayDefaultLogoStorageHash);
            string Storage = Platform.Storage.GetLocalFilePath(Configuration.config_customerDisplayDefaultLogoStorageHash);
            // Every Image in the content's visual tree tagged Logo gets its own bitmap loaded from
            // the locally stored logo file.
            foreach (Image Image in ((Visual)Content).GetVisualDescendants().OfType<Image>().Where((Image) => Image.Tag == "Logo"))
            {
                Image.Source = new Bitmap(Storage);
            }
        }

        LocationDAO Installation = CheckoutCore.Location.FetchLocation();
        FindElement<TextBlock>("LocationName").Text = Installation.location_companyname;
        FindElement<TextBlock>("YourPurchase").Text = this.FindResource("CustomerDisplay_YourPurchase").ToString().Replace("%1", Installation.location_companyname);
        // Article images need both the Y setting and an ArticleImage element.
        ShowArticleImages = Configuration.config_customerDisplayDefaultShowImages == "Y" && ArticleImage != null;
        return this;
    }

    /// <summary>
    /// Set the windows closed state
    /// </summary>
    public void SetClosed(bool Closed)
    {
        CustomerDisplayState = Closed ? CustomerDisplayStates.Closed : CustomerDisplayStates.Welcome;
    }

    public void DisplayReceipt(Receipt Receipt)
    {
        // A receipt with lines shows the Receipt state; an empty one falls back to Welcome.
        CustomerDisplayState = Receipt.HasRules() ? CustomerDisplayStates.Receipt : CustomerDisplayStates.Welcome;
        // Sometimes things get tricky, add a delay

        Dispatcher.UIThread.InvokeAsync(async () =>
        {
            // The order is handed to the receipt list from a later dispatcher callback after a 1
            // ms delay, not within this call.
            await Task.Delay(1);
            ReceiptLines.SetActiveReceipt(Receipt.GetOrder());
        }, DispatcherPriority.Normal);
    }

    public void HandleSelectedReceiptLine(SelectedReceiptLine Line, int Index)
    {
        ReceiptLines.SelectRuleIdx(Index);
        if (ShowArticleImages)
        {
            ((Control)ArticleImage.Parent).IsVisible = false;
            // The image is hidden first and shown again only after a bitmap loads. No selection
            // (Index below 0), a line without an article, a missing image path or a failing load
            // all leave it hidden.
            if (Index >= 0 && Line.Line.rule_articleId > 0)
            {
                string Image = Articles.FetchArticleImage(Line.Line.rule_articleId);
                if (Image != null) {
                    try
                    {
                        ArticleImage.Source = new Bitmap(Image);
                        ((Control)ArticleImage.Parent).IsVisible = true;
                    } catch (Exception m) { }
                }
            }
        }
    }
}
