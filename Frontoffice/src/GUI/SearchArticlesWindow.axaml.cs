/*
 * Lets the user search articles and pick one. Grid columns come from the configured search-article
 * columns in priority order, each with a converter chosen by its field name. Results reload from
 * Articles.SearchArticles when the window initializes and on key events from the keyword box. The
 * window closes with the selected article id, with 0 from the optional none button, or with null
 * on cancel. A sticker-printing dialog can also be opened for the selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Interactivity;
using AvaloniaTools;
using AvaloniaTools.Converters;
using CheckoutCore;
using CheckoutCore.DAO;
using Frontoffice.Converters;
using Platform.GUI.Messages;

namespace Frontoffice.GUI
{
  public partial class SearchArticlesWindow : WindowHelper
  {
    private TextBox Keywords;
    public DataGrid Results;
    public Button PrintSticker;
    
    public SearchArticlesWindow()
    {
      this.InitializeComponent();
      Keywords = this.FindElement<TextBox>("Keywords");
      Results = this.FindElement<DataGrid>("Results");
      PrintSticker = this.FindElement<Button>("PrintSticker");
      // Evaluated once at construction: the button shows only when at least one LABEL document and
      // at least one sticker printer exist.
      PrintSticker.IsVisible = Documents.FetchDocuments("LABEL").FetchAll().Length > 0 && CheckoutCore.Hardware.Implementations.StickerPrinters.FetchStickerPrinters().Length > 0;
      // Each configured column gets its header from the resource "Article_Field_" plus the field
      // name, its width from the configuration, and a one-way binding to that field.
      foreach (POSConfigurationsSearchArticleColumnsDAO Column in MainWindow.Configuration.config_interfaceSearchArticleColumns.OrderBy(Column => Column.column_priority))
      {
        // Fields not listed below keep the Empty converter. The price level, deposit and home copy
        // fields are shown as currency, and the VAT field as a percentage.
        IValueConverter Converter = new Empty();
        switch (Column.column_column)
        {
          case "article_pricelevel":
          case "article_deposit":
          case "article_homeCopy":
            Converter = new Currency();
            break;
          case "article_vatPercentage":
            Converter = new Percentage();
            break;
        }
        Results.Columns.Add(
          new DataGridTextColumn() { Header = this.FindResource("Article_Field_" + Column.column_column), Width = new(Column.column_width), Binding = new Binding(Column.column_column) { Converter = Converter, Mode = BindingMode.OneWay } }
        );
      }
    }
    
    /// <summary>
    /// Fluent call that reveals the button wired to SelectNone, then returns the window for
    /// chaining.
    /// </summary>
    public SearchArticlesWindow WithNoneButton()
    {
      this.FindElement<Button>("NoneButton").IsVisible = true;
      return this;
    }
    
    public void WindowInitialized(Object Sender, EventArgs EventArgs)
    {
      this.HandleOnScreenKeyboardInitialization(Sender, EventArgs);
      UpdateArticleResult(Sender);
      Keywords.Focus();
    }
    
    /// <summary>
    /// Called again on key events from the keyword box. On an exception, ItemsSource is left as it
    /// was, so the earlier results stay listed under the alert.
    /// </summary>
    public void UpdateArticleResult(Object Sender, Avalonia.Input.KeyEventArgs EventArgs = null)
    {
      try { Results.ItemsSource = Articles.SearchArticles(Keywords.Text, 1).FetchAll<ArticlesSimplifiedDAO>(); }
      catch (Exception Exception)
      {
        WindowHelper.CreateWindow<Alert>().WithException(Exception).ShowDialog(this);
      }
    }
    
    /// <summary>
    /// A null result tells the caller that nothing was chosen.
    /// </summary>
    public void Cancel(Object Sender = null, RoutedEventArgs EventArgs = null)
    {
      this.Close(null);
    }
    
    /// <summary>
    /// The window's result is the article_articleId of the selected row.
    /// </summary>
    public void AddSelectedArticle(Object Sender, RoutedEventArgs Args)
    {
      // Safety, shouldn't happen
      if (Results.SelectedItems.Count == 0)
        return;
      // Close the window
      this.Close(((ArticlesSimplifiedDAO)Results.SelectedItem).article_articleId);
    }
    
    /// <summary>
    /// Returns 0 for "no article", reachable only when WithNoneButton made the button visible.
    /// </summary>
    private void SelectNone(Object Sender, RoutedEventArgs Args)
    {
      // Close the window
      this.Close(0);
    }
    
    /// <summary>
    /// Loads the full article by id before handing it to the modal sticker window.
    /// </summary>
    public void OpenPrintStickerWindow(Object Sender, RoutedEventArgs Args)
    {
      // Safety, shouldn't happen
      if (Results.SelectedItems.Count == 0)
        return;
      // Open the article sticker printing window
      Int32 ArticleId = ((ArticlesSimplifiedDAO)Results.SelectedItem).article_articleId;
      WindowHelper.CreateWindow<ArticleStickerWindow>().WithArticle(Articles.FetchArticle(ArticleId)).ShowDialog(this);
    }
  }
}
