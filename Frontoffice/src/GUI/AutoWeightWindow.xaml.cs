/*
 * Dialog that requests one weighing from a scale for an article and closes with the scale's
 * response, or with null when its five-second countdown runs out first. Initialize fills in the
 * description and the price per presentation unit. It then starts the reading on a pool task and
 * the countdown on its own thread, and both send their UI updates and Close through the
 * dispatcher. Callers show it with ShowDialog and read the CurrentWeightResponse result.
 */
using AvaloniaTools;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using CheckoutCore;
using Avalonia.Threading;
using System;
using System.Threading.Tasks;
using System.Threading;
using CheckoutCore.DAO;
using IO_Drivers.Interfaces;

namespace Frontoffice.GUI;

public class AutoWeightWindow : WindowHelper
{
    /// <summary>
    /// Elements
    /// </summary>
    TextBlock ArticleDescription;
    TextBlock ArticleSale;
    ProgressBar TimeoutBar;
    TextBlock TimeoutText;

    /// <summary>
    /// Scale connection
    /// </summary>
    IWeightScale ScaleConnection;

    public AutoWeightWindow()
    {
        AvaloniaXamlLoader.Load(this);

        ArticleDescription = FindElement<TextBlock>("ArticleDescription");
        ArticleSale = FindElement<TextBlock>("ArticleSale");
        TimeoutBar = FindElement<ProgressBar>("TimeoutBar");
        TimeoutText = FindElement<TextBlock>("TimeoutText");
    }

    public AutoWeightWindow Initialize(ArticlesDAO Article, int Pricelevel, CheckoutCore.Hardware.Implementations.RegisteredWeightScale Scale)
    {

        // Gather requested unit data
        ArticleUnitsDAO PresentationContentsUnit = ArticleUnits.FetchUnit(Article.article_weightPresentationContentsUnitId);
        ArticleUnitsDAO ContentsUnit = ArticleUnits.FetchUnit(Article.article_contentsUnitId);
        ArticleUnitsDAO WeightScaleUnit = ArticleUnits.FetchUnit(Scale.Device.WeightUnitId);
        
        // A ratio of 0 is treated as 1, so the division below never divides by zero and the
        // products never collapse to zero.
        PresentationContentsUnit.unit_ratio = (PresentationContentsUnit.unit_ratio == 0) ? 1 : PresentationContentsUnit.unit_ratio;
        ContentsUnit.unit_ratio = (ContentsUnit.unit_ratio == 0) ? 1 : ContentsUnit.unit_ratio;
        WeightScaleUnit.unit_ratio = (WeightScaleUnit.unit_ratio == 0) ? 1 : WeightScaleUnit.unit_ratio;

        // Calculate the amount per presentation unit
        double VirtualContents = Article.article_mainContentsCalculated * PresentationContentsUnit.unit_ratio * Article.article_weightPresentationContents;

        // Scale unit ratio over contents unit ratio. With ratios 1000 and 1 this gives 1000, so a
        // sale price of 12.00 is sent to the scale as 0.012.
        double RequestFraction = WeightScaleUnit.unit_ratio / ContentsUnit.unit_ratio;

        // Fetch the sale price based on customer scope
        double CalculatingSalePrice = GetSalePrice(Article, Pricelevel);

        // Push the article name to the textbox
        ArticleDescription.Text = Article.article_description;

        // Push the units etc. to the sale area
        ArticleSale.Text = this.FindResource("Weight_SalePrice").ToString().Replace("%1", Article.article_weightPresentationContents.ToString() + " " + PresentationContentsUnit.unit_short) + " " + Currencies.Format(CalculatingSalePrice * VirtualContents);

        // Async ask for a reading on the selected connection
        Task.Run(async () =>
        {
            // The scale gets the description, the converted price and the article's tare. This
            // runs on a pool thread, so the response closes the dialog through the UI dispatcher.
            var WeightResponse = await Scale.GetScale().GetCurrentWeight(Article.article_description, CalculatingSalePrice / RequestFraction, Article.article_weightTare);
            Dispatcher.UIThread.InvokeAsync(() =>
            {
                Close(WeightResponse);
            });
        });

        // Start a countdown, after 5 seconds the stop the reading
        Thread TimeoutThread = new Thread(HandleTimeout);
        TimeoutThread.Start();

        return this;
    }

    /// <summary>
    /// Fetch the sale price for the pos pricelevel
    /// </summary>
    private double GetSalePrice(ArticlesDAO Article, int Pricelevel)
    {
        // Levels 1 to 10 map to the article's price fields; any other level gives 0.
        switch (Pricelevel)
        {
            case 1: return Article.article_pricelevel1;
            case 2: return Article.article_pricelevel2;
            case 3: return Article.article_pricelevel3;
            case 4: return Article.article_pricelevel4;
            case 5: return Article.article_pricelevel5;
            case 6: return Article.article_pricelevel6;
            case 7: return Article.article_pricelevel7;
            case 8: return Article.article_pricelevel8;
            case 9: return Article.article_pricelevel9;
            case 10: return Article.article_pricelevel10;
            default: return 0;
        }
    }

    /// <summary>
    /// Start a countdown om 
    /// </summary>
    private void HandleTimeout()
    {
        // how many seconds will this countdown last
        int Timeout = 5;
        int SecondsRemaining = Timeout;
        // PerPercentage is 0.05, so the bar value is elapsed seconds times 20; with 2 seconds left
        // it shows (5 − 2) / 0.05 = 60.
        double PerPercentage = Timeout / 100d;
        while (SecondsRemaining > 0)
        {
            Dispatcher.UIThread.InvokeAsync(() =>
            {
                TimeoutBar.Value = (Timeout - SecondsRemaining) / PerPercentage;
                TimeoutText.Text = TimeSpan.FromSeconds(SecondsRemaining).ToString(@"mm\:ss");
            });
            SecondsRemaining--;
            // One tick per second on this dedicated thread; after five ticks the dialog closes
            // with null, the timeout result.
            Thread.Sleep(1000);
        }

        Dispatcher.UIThread.InvokeAsync(() =>
        {
            Close(null);
        });
    }
}
