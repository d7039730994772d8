/*
 * Searches past receipts and opens one in detail. SearchReceipts sends the filled-in criteria to
 * the searchReceipts API through a waiting dialog and fills the grid with the orders it returns.
 * Selecting a row enables the open button, and OpenReceipt fetches the full order before showing
 * ReceiptDetailsWindow.
 */
using AvaloniaTools;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Platform;
using CheckoutCore;
using CheckoutCore.DAO;
using NP.Utilities;
using Avalonia.Interactivity;
using System;
using Platform.GUI.Messages;
using Avalonia.Input;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Platform.GUI;

namespace Frontoffice.GUI
{
    public class HistoryWindow : WindowHelper
    {
        private DataGrid Results;
        private TextBox ReceiptNumber;
        private Platform.CalendarDatePicker Timestamp;
        private TextBox Customer;
        private ArticleSearchBox ArticleId;
        private TextBox SerialNumber;
        private Button OpenReceiptButton;

        public HistoryWindow()
        {
            AvaloniaXamlLoader.Load(this);

            Results = FindElement<DataGrid>("Results");
            ReceiptNumber = FindElement<TextBox>("ReceiptNumber");
            Timestamp = FindElement<Platform.CalendarDatePicker>("Timestamp");
            Customer = FindElement<TextBox>("Customer");
            ArticleId = FindElement<ArticleSearchBox>("ArticleId");
            SerialNumber = FindElement<TextBox>("SerialNumber");
            OpenReceiptButton = FindElement<Button>("OpenReceipt");

            // The serial number filter appears only when departments or articles require serial
            // numbers.
            FindElement<StackPanel>("HasSerialNumbers").IsVisible = Departments.RequiresSerialNumbers() || Articles.RequiresSerialNumbers();
        }

        public void WindowInitialized(object Sender, EventArgs Args)
        {
            HandleOnScreenKeyboardInitialization(Sender, Args);
        }

        private void Close(object Sender, RoutedEventArgs E)
        {
            Close();
        }

        public async void OpenReceipt(object Sender, RoutedEventArgs Args)
        {
            if (Results.SelectedItem is OrdersDAO Selected)
            {
                // A missing device id is sent as 0; a null result opens no details window.
                OrdersDAO Order = await Receipts.FetchDataset(Selected.order_receiptNumber, Selected.order_deviceId.GetValueOrDefault(), Selected.order_timestamp, this);

                if (Order == null)
                {
                    return;
                }

                CreateWindow<ReceiptDetailsWindow>()
                    .ForReceipt(Order)
                    .ShowDialog(this);
            }
        }

        private async void SearchReceipts(object Sender, RoutedEventArgs Args)
        {
            // At least one criterion is needed, and an article id of 0 or less counts as empty.
            if (ReceiptNumber.Text.IsNullOrEmpty() && Timestamp.SelectedDate == null && Customer.Text.IsNullOrEmpty() && ArticleId.ArticleId <= 0 && SerialNumber.Text.IsNullOrEmpty())
            {
                CreateWindow<Alert>()
                    .WithMessage((string)this.FindResource("ReceiptHistory_EmptyForm"))
                    .ShowDialog(this);

                return;
            }

            // The parameters go in a fixed order, with the date written as yyyy-MM-dd, or null
            // when no date is picked.
            JToken Response = await CreateWindow<AwaitAPIWindow>()
                .WithRequest("searchReceipts", new APIParameters { ReceiptNumber.Text, Timestamp.SelectedDate?.ToString("yyyy-MM-dd"), Customer.Text, ArticleId.ArticleId, SerialNumber.Text })
                .WithRequestMessage(this.FindResource("ReceiptHistory_Searching").ToString())
                .ShowDialog<JToken>(this);

            // Request Cancelled
            if (Response.Type == JTokenType.Integer && Response.ToObject<int>() == -1)
            {
                return;
            }

            if (Response.Type == JTokenType.Array)
            {
                // New results start with the open button disabled until EnableOpenReceiptButton
                // sees a selected order; a response that is neither an array nor the cancel value
                // leaves the grid as it was.
                OpenReceiptButton.IsEnabled = false;
                Results.ItemsSource = Response.ToObject<OrdersDAO[]>();
            }
        }

        public void EnableOpenReceiptButton(object Sender, SelectionChangedEventArgs Args)
        {
            if (Results.SelectedItem is OrdersDAO)
            {
                OpenReceiptButton.IsEnabled = true;
            }
        }
    }
}
