/*
 * Shows a receipt's totals: the article count, the amount to pay and one row per VAT detail. The
 * named template parts are found when the template is applied. Reset and UpdateTotals poll every
 * 100 ms until TotalBlock is set, so early calls wait instead of touching null fields.
 * UpdateTotals hides the block when there are no lines, and otherwise rebuilds the VAT rows.
 */
using System;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using Avalonia.Media;

using AvaloniaTools;

using CheckoutCore;

using NP.Utilities;

namespace Frontoffice.GUI.Theme;

public class ThemeReceiptTotals: TemplatedControl
{
    public Grid      TotalBlock;
    public StackPanel VatLines;
    public TextBlock   ArticleCount;
    public TextBlock   TotalAmount;

    public ThemeReceiptTotals()
    {
        TemplateApplied += OnTemplateApplied;
    }

    void OnTemplateApplied(object Sender, TemplateAppliedEventArgs Args)
    {
        TotalBlock    = Args.NameScope.Find<Grid>("TotalBlock");
        ArticleCount  = Args.NameScope.Find<TextBlock>("ArticleCount");
        VatLines      = Args.NameScope.Find<StackPanel>("VatLines");
        TotalAmount   = Args.NameScope.Find<TextBlock>("TotalAmount");
    }

    public async void Reset()
    {
        while (TotalBlock==null) await Task.Delay(100);
        TotalBlock.IsVisible = false;
    }

    public  async void UpdateTotals(CheckoutCore.DAO.OrdersDAO Order, bool HasLines)
    {
        while (TotalBlock==null) await Task.Delay(100);

        if (!HasLines)
        {
            Reset();
            return;
        }
        
        TotalBlock.IsVisible = true;
        
        ArticleCount.Text = Order.order_totals.total_amount.ToString();
        // A null total_pay is shown as a formatted zero.
        TotalAmount.Text  = Currencies.Format(Order.order_totals.total_pay.GetValueOrDefault());

        // Cleared first so each update replaces the VAT rows instead of appending to them.
        VatLines.Children.Clear();
        
        foreach (var VatDetail in Order.order_totals.total_vatDetails)
        { 
            var Line = new StackPanel { Orientation = Orientation.Horizontal };
            
            // Receipt_VatLine is a template in which %1 becomes the VAT description and %2 the
            // percentage with a sign, for example 21 gives "21%".
            Line.Children.Add(new TextBlock { Foreground = Foreground, Width = 150, Text = this.FindResource("Receipt_VatLine").ToString().Replace("%1", VatDetail.vat_description).Replace("%2", VatDetail.vat_percentage + "%") });
            Line.Children.Add(new TextBlock { Foreground = Foreground, Text  = Currencies.Format(VatDetail.vat_vat.GetValueOrDefault()) });
            
            VatLines.Children.Add(Line);
        }
    }
}
