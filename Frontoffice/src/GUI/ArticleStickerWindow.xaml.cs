/*
 * Lets an operator print article stickers: the window lists label templates and sticker printers,
 * takes a copy count and, for WEIGHT articles, a weight from the on-screen keypad, the keyboard or
 * a scale reading. WithArticle must be called before any input, because the weight readout reads
 * Article. Keypad and key handlers all write to whichever box FocusedTextBox points at. On print,
 * GetPreparedArticle reloads the article, builds a 13-digit barcode ending in a GetCheckSum digit
 * and scales prices by weight. The chosen template is then rendered with those fields and sent to
 * the chosen printer.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia;
using Avalonia.Media;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using AvaloniaTools;
using Material.Icons.Avalonia;
using CheckoutCore;
using IO_Drivers.Interfaces;
using System.Linq;
using System.Collections.Generic;
using DotLiquid;
using Platform.GUI.Messages;
using Avalonia.Threading;
using System;
using CheckoutCore.DAO;

namespace Frontoffice.GUI;

public class ArticleStickerWindow : WindowHelper
{
    /// <summary>
    /// Active article
    /// </summary>
    public ArticlesDAO Article { get; set; }

    /// <summary>
    /// Elements
    /// </summary>
    public ComboBox Label;
    public TextBox ArticleDescription;
    public TextBox Weight;
    public TextBox WeightDisplay;
    public ComboBox Printer;
    public TextBox Amount;
    /// <summary>
    /// Target of every keypad and keyboard edit. It starts as Amount, WithArticle switches it to
    /// Weight for WEIGHT articles, and the GotFocus handlers move it when a box is tapped.
    /// </summary>
    TextBox FocusedTextBox;
    /// <summary>
    /// Containers
    /// </summary>
    public StackPanel LabelContainer;
    public StackPanel WeightContainer;
    public MaterialIcon ReadoutWeight;
    public StackPanel PrinterContainer;

    public ArticleStickerWindow()
    {
        AvaloniaXamlLoader.Load(this);

        Label = FindElement<ComboBox>("Label");
        ArticleDescription = FindElement<TextBox>("ArticleDescription");
        Weight = FindElement<TextBox>("Weight");
        WeightDisplay = FindElement<TextBox>("WeightDisplay");
        Printer = FindElement<ComboBox>("Printer");
        Amount = FindElement<TextBox>("Amount");

        LabelContainer = FindElement<StackPanel>("LabelContainer");
        WeightContainer = FindElement<StackPanel>("WeightContainer");
        PrinterContainer = FindElement<StackPanel>("PrinterContainer");

        ReadoutWeight = FindElement<MaterialIcon>("ReadoutWeight");
        // Fetch a list of label templates
        List<DocumentsDAO> Labels = Documents.FetchDocuments("LABEL").FetchAll<DocumentsDAO>().ToList();
        Label.ItemsSource = Labels;
        Label.SelectedIndex = 0;
        LabelContainer.IsVisible = Labels.Count > 1;

        // Fetch a list of printers
        var Printers = CheckoutCore.Hardware.Implementations.StickerPrinters.FetchStickerPrinters();
        Printer.ItemsSource = Printers;
        Printer.SelectedIndex = 0;
        PrinterContainer.IsVisible = Printers.Length > 1;
        FocusedTextBox = Amount;
    }

    /// <summary>
    /// Push the sticker information with
    /// </summary>
    public ArticleStickerWindow WithArticle(ArticlesDAO WithArticle)
    {
        Article = WithArticle;
        ArticleDescription.Text = Article.article_description;

        // Refreshes the readout once Article is set; it reads article_contentsUnit, so it cannot
        // run before this point.
        UpdateWeightLabel();

        // If this is a weight article, focus on the weight
        if (Article.article_type == "WEIGHT")
        {
            WeightContainer.IsVisible = true;
            // The scale-reading icon appears only when at least one scale is registered for the
            // article's contents unit.
            ReadoutWeight.IsVisible = CheckoutCore.Hardware.Implementations.WeightScales.FetchWeightScales(Article.article_contentsUnitId).Length >= 1;
            FocusedTextBox = Weight;
        }
        else
        {
            WeightContainer.IsVisible = false;
        }
        return this;
    }

    // Close the window
    public void Close(object Sender, RoutedEventArgs Args)
    {
        Close();
    }

    // Set the weight as the active textfield
    private void FocusWeightField(object Sender, GotFocusEventArgs Args)
    {
        FocusedTextBox = Weight;
    }

    // Set the amount as the active textfield
    private void FocusAmountField(object Sender, GotFocusEventArgs Args)
    {
        FocusedTextBox = Amount;
    }

    // Add a number to the numberpad
    public void AddTagToInput(object Sender, RoutedEventArgs Args)
    {
        // Each keypad button carries its digit in Tag.
        AddTextToInput(((Button)Sender).Tag.ToString());
    }
    public void AddTextToInput(string Text)
    {
        FocusedTextBox.Text += Text;

        // The weight readout is refreshed after every edit, including edits to Amount, where it
        // just redraws the same value.
        UpdateWeightLabel();
    }

    // Remove a charater from the amount
    public void BackspaceInput(object Sender, RoutedEventArgs Args)
    {
        // An empty box is left as is, so Substring never gets a negative length.
        if (FocusedTextBox.Text.Length > 0)
        {
            FocusedTextBox.Text = FocusedTextBox.Text.Substring(0, FocusedTextBox.Text.Length - 1);
            UpdateWeightLabel();
        }
    }

    // Clear the amount
    public void ClearInput(object Sender, RoutedEventArgs Args)
    {
        FocusedTextBox.Text = "";
        UpdateWeightLabel();
    }

    /// <summary>
    /// Reloads the article rather than editing Article, so the barcode and scaled prices exist only
    /// on the returned copy that the template is rendered from.
    /// </summary>
    public object GetPreparedArticle()
    {
        // Clone the original article
        ArticlesDAO CopiedModel = Articles.FetchArticle(Article.article_articleId);
        // Non-weight barcode: 268 plus the article id zero-padded to nine digits, giving a
        // 12-digit body before the check digit; id 42 gives 268000000042.
        CopiedModel.article_barcode = "268" + Article.article_articleId.ToString().PadLeft(9, '0');

        // If the article is a weight, calculate its total val
        if (Article.article_type == "WEIGHT")
        {
            string Query = "SELECT * FROM `ArticlesIdentifiers` WHERE `identifier_articleId` = ? AND `identifier_deleted` = 'N' LIMIT 1";
            Database.QueryParams QueryParams = new();
            QueryParams.Add(Article.article_articleId);
            Database.ResultSet Identifier = Database.Database.Query(Query, QueryParams).Fetch();
            // For weight articles the 268 prefix is replaced by the first six characters of the
            // article's first non-deleted identifier. An identifier shorter than six characters
            // makes Substring throw, which ExecutePrint reports in an alert.
            CopiedModel.article_barcode = Identifier.GetString("identifier_identifier").Substring(0, 6);

            // The amount of kilos
            double Kilos = GetWeightAmount();
            // Weight goes in as whole grams padded to 6 digits, e.g. 1.25 kg gives "001250"; 1000 kg
            // and over breaks the 12-digit length the checksum expects.
            CopiedModel.article_barcode += (Kilos * 1000).ToString("0").PadLeft(6, '0');

            // The info line uses the unscaled price level 1 per kilo, e.g. 1.250kg x 8.00 p/kg,
            // because it is built before the price levels below are multiplied.
            CopiedModel.article_weightInfo = Kilos.ToString("0.000") + "kg x " + Article.article_pricelevel1.ToString("0.00") + " p/kg";

            // All ten price levels become totals for the weighed amount.
            CopiedModel.article_pricelevel1 *= Kilos;
            CopiedModel.article_pricelevel2 *= Kilos;
            CopiedModel.article_pricelevel3 *= Kilos;
            CopiedModel.article_pricelevel4 *= Kilos;
            CopiedModel.article_pricelevel5 *= Kilos;
            CopiedModel.article_pricelevel6 *= Kilos;
            CopiedModel.article_pricelevel7 *= Kilos;
            CopiedModel.article_pricelevel8 *= Kilos;
            CopiedModel.article_pricelevel9 *= Kilos;
            CopiedModel.article_pricelevel10 *= Kilos;
        }
        // Generate the checksum
        CopiedModel.article_barcode += GetCheckSum(CopiedModel.article_barcode).ToString();
        return CopiedModel;
    }

    // Execute the print edocument
    public async void ExecutePrint(object Sender, RoutedEventArgs Args)
    {
        // Everything, GetPreparedArticle included, runs inside this try, so a missing label or
        // printer selection, a template error or a printer error ends in an alert instead of
        // escaping this async void handler. A parsed copy count of 0 prints one sticker.
        try
        {
            // Set the label and printer we will be using
            DocumentsDAO Label = (DocumentsDAO)this.Label.SelectedItem;
            CheckoutCore.Hardware.Implementations.RegisteredStickerPrinter Printer = (CheckoutCore.Hardware.Implementations.RegisteredStickerPrinter)this.Printer.SelectedItem;

            // Prepare the parse
            Liquid.UseRubyDateFormat = true;
            DotLiquid.Template Parser = DotLiquid.Template.Parse(Label.document_xml);
            DotLiquid.Template.RegisterFilter(typeof(LiquidFilters));

            // Confert the xml to something we can push to the printer
            string ProcessedXml = Parser.Render(Hash.FromAnonymousObject(GetPreparedArticle()));

            // Try to read the amount from the amount input
            int Amount = Parsers.ParseInt(this.Amount.Text);

            // Execute the print
            await Printer.GetPrinter().PrintSticker(ProcessedXml, Amount == 0 ? 1 : Amount);
        }
        catch (Exception Exception)
        {
            await WindowHelper.CreateWindow<Alert>().WithException(Exception).ShowDialog(this);
        }
    }

    // Handle keypress event
    public void HandleKeyPressEvent(object Sender, KeyEventArgs Args)
    {
        // Keys are marked handled up front; only the default branch hands unhandled keys back.
        // Digits from both key rows feed the focused box. There is no decimal key, so weights are
        // typed in thousandths, e.g. 1250 for 1.250.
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
            case Key.Enter:
                ExecutePrint(null, null);
                break;
            case Key.Back:
                BackspaceInput(null, null);
                break;
            case Key.Escape:
            case Key.Delete:
                ClearInput(null, null);
                break;
            // Nothing
            default: Args.Handled = false; break;
        }
    }

    // Automatically read the scale
    private async void AutoReadWeight(object Sender, PointerPressedEventArgs Args)
    {

        // Try to find the weighing scale
        var Scale = await Hardware.FetchWeightScale(Article.article_contentsUnitId, this);
        // When no scale is found nothing happens, and manual weight entry stays available.
        if (Scale == null) { return; }
        
        // The dialog reads at price level 1 and returns null if its countdown closes it first; the
        // null-conditional check below treats that as no reading.
        CurrentWeightResponse Result = await WindowHelper.CreateWindow<AutoWeightWindow>().Initialize(Article, 1, Scale).ShowDialog<CurrentWeightResponse>(this);
        if (Result?.Message == WeightScaleResponseMessage.Success)
        {
            // The scale weight is stored in thousandths to match GetWeightAmount, e.g. 0.845
            // becomes 845, and the sticker prints straight away.
            Weight.Text = (Result.Weight * 1000).ToString();
            UpdateWeightLabel();
            ExecutePrint(null, null);
        }
    }

    private double GetWeightAmount()
    {
        // Weight text holds thousandths, so 1250 returns 1.25; null text is passed as 0d.
        return Parsers.ParseDouble(Weight.Text ?? (object)0d) / 1000;
    }

    private void UpdateWeightLabel()
    {
        // Three decimals plus the article's contents unit, e.g. 1.250 kg.
        WeightDisplay.Text = GetWeightAmount().ToString("0.000") + " " + Article.article_contentsUnit;
    }

    /// <summary>
    /// The codes algorithm 
    /// </summary>
    public static int GetCheckSum(string eanCode)
    {
        // Accepts 8 to 13 characters; GetPreparedArticle passes a 12-digit body.
        if (eanCode.Length > 13 || eanCode.Length < 8)
        {
            throw new ArgumentOutOfRangeException("not a ean code");
        }

        if (eanCode.Any(x => x < '0'))
        {
            throw new Exception("string should only contain digits");
        }


        //if eanCode has 8 digits, two zeros will get added and final 0 is appended in last step.
        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        // The prefix from AddFakeNumber is a single "0" for 8-character input and empty for any
        // other length, which shifts the alternating weights by one position.
        sb.Append(AddFakeNumber(eanCode));
        sb.Append(eanCode);
        double sum = 0;
        // Weights alternate 1,3 from the left over every digit of the body.
        for (int i = 0; i < sb.ToString().Length; i++)
        {
            int n = Convert.ToInt32(sb[i].ToString());
            sum += i % 2 == 0 ? n : 3 * n;
        }
        // Returns Ceiling(sum / 10) * 10 − sum. Body 268000000123 sums to 42; 4.2 rounded up gives
        // 50, so the check digit is 8. A sum that is already a multiple of ten gives 0.
        return (int)(CheckoutCore.Math.Ceiling(sum / 10) * 10 - sum);
    }

    private static string AddFakeNumber(string eanCode)
    {
        if (eanCode.Length != 8) { return ""; }
        var fakecode = new string[13 - eanCode.Length];
        for (int i = 0; i < 13 - eanCode.Length; i++)
        {
            fakecode[i] = "0";
        }
        return fakecode[0] ?? "";
    }
}
