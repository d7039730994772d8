/*
 * Finishing dialog for a receipt that shows the change amount and reacts to cash drawer events.
 * Opening the drawer disables the action buttons. Closing it re-enables them, records how many
 * whole seconds the drawer was open, and starts a background countdown that closes the window with
 * that duration as its result. Pressing change customer, print invoice or mail invoice cancels the
 * countdown first.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using CheckoutCore;
using CheckoutCore.DAO;
using CheckoutCore.Hardware.Implementations;
using Platform;
using System;
using System.ComponentModel;
using System.Threading;

namespace Frontoffice.GUI
{

  public class ReceiptFinishWindow : ReceiptWindow
  {

    private TextBlock ReturnAmount;
    private TextBlock CloseCountDown;
    /// <summary>
    /// Set on the UI thread and polled by the countdown thread; once it is true, the window is not
    /// closed automatically.
    /// </summary>
    private bool CountDownCancelled = false;
    private Button CloseButton;
    private DateTime DrawerOpened;
    private int DrawerTime;

    public ReceiptFinishWindow()
    {
      AvaloniaXamlLoader.Load(this);
      InitializeButtons();
      ReturnAmount = FindElement<TextBlock>("ReturnAmount");
      CloseCountDown = FindElement<TextBlock>("CloseCountDown");
      CloseButton = FindElement<Button>("CloseButton");
      CashDrawers.DrawerOpened += DrawerOpenedEventReceived;
      CashDrawers.DrawerClosed += DrawerClosedEventReceived;
    }

    /// <summary>
    /// Matches the window Closing signature and removes both drawer handlers added in the
    /// constructor, so a closed window stops receiving drawer events.
    /// </summary>
    public void UnbindDrawerListener(Object Sender, WindowClosingEventArgs Args)
    {
      CashDrawers.DrawerOpened -= DrawerOpenedEventReceived;
      CashDrawers.DrawerClosed -= DrawerClosedEventReceived;
    }

    public void DrawerOpenedEventReceived(Object Sender, DrawerEventArgs Args)
    {
      // This timestamp is the start point used later to compute DrawerTime.
      DrawerOpened = DateTime.Now;
      // Control changes are sent to the UI thread because the drawer event may arrive on another
      // thread.
      Dispatcher.UIThread.InvokeAsync(delegate
      {
        CloseButton.IsEnabled = false;
        PrintInvoiceButton.IsEnabled = false;
        ChangeCustomerButton.IsEnabled = false;
        PrintInvoiceButton.IsEnabled = false;
        MailInvoiceButton.IsEnabled = false;
      }, DispatcherPriority.Normal);
    }

    public void DrawerClosedEventReceived(Object Sender, DrawerEventArgs Args)
    {
      Dispatcher.UIThread.InvokeAsync(delegate
      {
        CloseCountDown.IsVisible = true;
        CloseButton.IsEnabled = true;
        PrintInvoiceButton.IsEnabled = true;
        ChangeCustomerButton.IsEnabled = true;
        PrintInvoiceButton.IsEnabled = true;
        MailInvoiceButton.IsEnabled = true;
      }, DispatcherPriority.Normal);
      // Rounded up to whole seconds; for example, a drawer open for 3.2 seconds gives 4.
      DrawerTime = (int)CheckoutCore.Math.Ceiling((DateTime.Now - DrawerOpened).TotalSeconds);
      // Eleven ticks of one second each, so the window closes about eleven seconds after the
      // drawer shuts unless the countdown is cancelled.
      int CountDownTime = 10 + 1;
      new Thread(delegate ()
      {
        while (CountDownTime > 0 && !CountDownCancelled)
        {
          Dispatcher.UIThread.InvokeAsync(delegate
          {
            CloseCountDown.Text = "(" + CountDownTime.ToString() + ")";
          }, DispatcherPriority.Normal);
          CountDownTime--;
          Thread.Sleep(1000);
        }
        if (!CountDownCancelled)
        {
          // Closing with DrawerTime hands the open duration back as the dialog result.
          Dispatcher.UIThread.InvokeAsync(() => Close(DrawerTime), DispatcherPriority.Normal);
        }
      }).Start();
    }

    private void CancelCountDown()
    {
      CountDownCancelled = true;
      // Hiding the label removes the visible countdown; the thread stops at its next loop check,
      // within about a second.
      CloseCountDown.IsVisible = false;
    }

    public ReceiptFinishWindow ForReceipt(OrdersDAO Receipt)
    {
      base.ForReceipt(Receipt);
      // Transfer receipts hide the customer and invoice buttons in addition to whatever the base
      // method already hid.
      if (Receipt.order_type == "EFTTRANSFER")
      {
        ChangeCustomerButton.IsVisible = false;
        PrintInvoiceButton.IsVisible = false;
        MailInvoiceButton.IsVisible = false;
      }
      return this;
    }

    public ReceiptFinishWindow WithReturnAmount(Double Amount)
    {
      ReturnAmount.Text = Currencies.Format(Amount);
      return this;
    }

    public void Close(Object Sender, RoutedEventArgs Args)
    {
      Close(DrawerTime);
    }

    public new void ChangeCustomer(Object Sender, RoutedEventArgs Args)
    {
      // Cancelling first keeps the window from closing itself while the customer dialog is open;
      // the two handlers below do the same.
      CancelCountDown();
      base.ChangeCustomer(Sender, Args);
    }

    public new void PrintInvoice(Object Sender, RoutedEventArgs Args)
    {
      CancelCountDown();
      base.PrintInvoice(Sender, Args);
    }

    public new void MailInvoice(Object Sender, RoutedEventArgs Args)
    {
      CancelCountDown();
      base.MailInvoice(Sender, Args);
    }

  }

}
