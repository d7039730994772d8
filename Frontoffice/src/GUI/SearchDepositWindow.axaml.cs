/*
 * Lets the user search article deposits and pick one. Results reload from
 * ArticleDeposits.SearchDeposit when the window initializes and on key events from the keyword
 * box. The window closes with the selected deposit_depositId, or with no result on cancel.
 */
using System;
using Avalonia.Controls;
using Avalonia.Interactivity;
using AvaloniaTools;
using AvaloniaTools.Converters;
using CheckoutCore;
using CheckoutCore.DAO;
using Platform.GUI.Messages;

namespace Frontoffice.GUI
{
  public partial class SearchDepositWindow : WindowHelper
  {
    private TextBox Keywords;
    public DataGrid Results;
    
    public SearchDepositWindow()
    {
      this.InitializeComponent();
      Keywords = this.FindElement<TextBox>("Keywords");
      Results = this.FindElement<DataGrid>("Results");
    }
    
    public void WindowInitialized(Object Sender, EventArgs EventArgs)
    {
      this.HandleOnScreenKeyboardInitialization(Sender, EventArgs);
      UpdateDepositResult(Sender);
      Keywords.Focus();
    }
    
    /// <summary>
    /// On an exception, an alert is shown and the previous ItemsSource is kept.
    /// </summary>
    public void UpdateDepositResult(Object Sender, Avalonia.Input.KeyEventArgs EventArgs = null)
    {
      try { Results.ItemsSource = ArticleDeposits.SearchDeposit(Keywords.Text, true).FetchAll<ArticleDepositsDAO>(); }
      catch (Exception Exception)
      {
        WindowHelper.CreateWindow<Alert>().WithException(Exception).ShowDialog(this);
      }
    }
    
    /// <summary>
    /// Closes without passing a result.
    /// </summary>
    public void Cancel(Object Sender = null, RoutedEventArgs EventArgs = null)
    {
      this.Close();
    }
    
    /// <summary>
    /// Returns the deposit_depositId of the selected row.
    /// </summary>
    public void AddSelectedDeposit(Object Sender, RoutedEventArgs Args)
    {
      // Safety, shouldn't happen
      if (Results.SelectedItems.Count == 0)
        return;
      // Close the window
      this.Close(((ArticleDepositsDAO)Results.SelectedItem).deposit_depositId);
    }
  }
}
