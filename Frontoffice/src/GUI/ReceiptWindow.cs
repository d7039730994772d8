/*
 * Base receipt window offering change customer, receipt reprint, invoice print and invoice mail
 * actions for one stored receipt. Subclasses load their XAML and call InitializeButtons;
 * ForReceipt then sets CurrentReceipt, which every handler reads. Receipts are identified by
 * receipt number, device id and timestamp throughout. The invoice actions first require a customer
 * and sync the receipt when it has no order id. They then call the server through AwaitAPIWindow
 * and store the returned invoice number on CurrentReceipt, and any failure in those steps is
 * caught and shown in an Alert.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using AvaloniaTools;
using CheckoutCore;
using CheckoutCore.DAO;
using CheckoutCore.DataHandlers;
using CheckoutCore.Hardware.Implementations;
using IO_Drivers.Interfaces;
using Newtonsoft.Json.Linq;
using Platform;
using Platform.GUI;
using Platform.GUI.Messages;
using SafeFileWrite;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Frontoffice.GUI
{

  public class ReceiptWindow : WindowHelper
  {

    protected Button ChangeCustomerButton;
    private Button PrintReceiptButton;
    protected Button PrintInvoiceButton;
    protected Button MailInvoiceButton;
    /// <summary>
    /// Null until ForReceipt is called; every handler dereferences it.
    /// </summary>
    protected OrdersDAO CurrentReceipt;


    /// <summary>
    /// Needs the XAML already loaded, because it looks up the buttons by name.
    /// </summary>
    protected void InitializeButtons()
    {
      PrintReceiptButton = FindElement<Button>("PrintReceipt");
      ChangeCustomerButton = FindElement<Button>("ChangeCustomerButton");
      PrintInvoiceButton = FindElement<Button>("PrintInvoiceButton");
      MailInvoiceButton = FindElement<Button>("MailInvoiceButton");
      // With no document printer configured, the invoice print button is hidden.
      if (DocumentPrinters.FetchDocumentPrinters().Length == 0)
      {
        PrintInvoiceButton.IsVisible = false;
      }
    }

    public ReceiptWindow ForReceipt(OrdersDAO Receipt)
    {
      CurrentReceipt = Receipt;
      // On-account receipts hide the customer and invoice actions.
      if (CurrentReceipt.order_requestedPaymentMoment == "ONACCOUNT")
      {
        ChangeCustomerButton.IsVisible = false;
        PrintInvoiceButton.IsVisible = false;
        MailInvoiceButton.IsVisible = false;
      }
      return this;
    }

    public async void ChangeCustomer(Object Sender, RoutedEventArgs Args)
    {
      // A receipt that already has an invoice number cannot change customer; the user only sees an
      // alert.
      if (CurrentReceipt.order_invoiceNumber != null)
      {
        await CreateWindow<Alert>()
          .WithMessage(this.FindResource("Receipt_ChangeCustomerException").ToString())
          .ShowDialog(this);
        return;
      }
      RelationsDAO Relation = await CreateWindow<RelationWindow>()
        .WithRelation(CurrentReceipt.ConvertToRelation())
        .WithoutSync()
        .ShowDialog<RelationsDAO>(this);
      // Null means the relation dialog was dismissed, so nothing is changed.
      if (Relation != null)
      {
        await Receipts.UpdateReceiptWithCustomerInformation(CurrentReceipt.order_receiptNumber, CurrentReceipt.order_deviceId.GetValueOrDefault(), CurrentReceipt.order_timestamp, Relation, this);
        // Database sync runs on its own thread so the UI is not held up, and the in-memory receipt
        // is then updated to match the stored one.
        new Thread(delegate ()
        {
          DatabaseSynchronisation.SyncDatabase(false);
        }).Start();
        CurrentReceipt.FillWithRelation(Relation);
      }
    }

    public async void PrintReceipt(Object Sender, RoutedEventArgs Args)
    {
      var Printer = await Hardware.FetchReceiptPrinter(ReceiptType.Receipt, this);
      if (Printer == null)
      {
        return;
      }
      // Reloads the receipt from storage instead of printing CurrentReceipt, so the latest stored
      // values are used.
      OrdersDAO Dataset = await Receipts.FetchDataset(CurrentReceipt.order_receiptNumber, CurrentReceipt.order_deviceId.GetValueOrDefault(), CurrentReceipt.order_timestamp, this);
      if (Dataset == null)
      {
        return;
      }
      Receipts.UpdatePrintReceiptCount(Dataset.order_receiptNumber, Dataset.order_deviceId.GetValueOrDefault(), Dataset.order_timestamp);
      // Mirrors the stored increment on the loaded copy so the printout shows the new count; for
      // example, null becomes 1 and 2 becomes 3.
      Dataset.order_receiptPrints = Dataset.order_receiptPrints == null ? 1 : Dataset.order_receiptPrints + 1;
      Dataset TranslatedDataset = new Dataset(JObject.FromObject(Dataset));
      // A missing layout id falls back to 0 through GetValueOrDefault.
      ReceiptParser Parser = new ReceiptParser(Dataset.order_receiptLayoutId.GetValueOrDefault(), Printer);
      Parser.Parse(TranslatedDataset);
      Parser.Print();
    }

    private async Task<Boolean> CheckCustomer()
    {
      // Only the RELATION and DEFINED relation types count as a customer for invoicing.
      if (CurrentReceipt.order_relationType != "RELATION" && CurrentReceipt.order_relationType != "DEFINED")
      {
        await CreateWindow<Alert>()
          .WithMessage(this.FindResource("Receipt_InvoiceNeedsCustomer").ToString())
          .ShowDialog(this);
        return false;
      }
      return true;
    }

    private async Task CheckNeedsSync()
    {
      // If an order id is present, no sync is run; otherwise SyncReceipts is awaited before the
      // API request.
      if (CurrentReceipt.order_orderId != null)
      {
        return;
      }
      await Receipts.SyncReceipts(true, this);
    }

    public async void PrintInvoice(Object Sender, RoutedEventArgs Args)
    {
      if (!await CheckCustomer())
      {
        return;
      }
      try
      {
        await CheckNeedsSync();
        IDocumentPrinter Printer = await Hardware.FetchDocumentPrinter(DocumentType.Invoice, this);
        if (Printer == null)
        {
          return;
        }
        JToken Response = await CreateWindow<AwaitAPIWindow>()
          .WithRequest("fetchInvoiceForReceipt", new APIParameters
          {
            CurrentReceipt.order_receiptNumber,
            CurrentReceipt.order_deviceId,
            CurrentReceipt.order_timestamp
          })
          .WithRequestMessage(this.FindResource("AwaitMessage_GenerateInvoice").ToString())
          .WithExceptionMessage(this.FindResource("Receipt_InvoicePrintException").ToString())
          .NonCancellable()
          .ShowDialog<JToken>(this);
        // An integer -1 response ends the action without an error or an invoice number.
        if (Response.Type == JTokenType.Integer && Response.ToObject<Int32>() == -1)
        {
          return;
        }
        dynamic ResponseData = Response.ToObject<dynamic>();
        CurrentReceipt.order_invoiceNumber = ResponseData["invoice_invoiceNumber"];
        // A GUID name gives each print its own temporary file.
        String TempFile = Path.GetTempPath() + Guid.NewGuid().ToString() + ".pdf";
        // The base64 invoice_document is decoded to PDF bytes, printed from disk, and the file is
        // then deleted.
        SafeFileWrite.SafeFileWrite.WriteAllBytes(TempFile, Convert.FromBase64String(ResponseData["invoice_document"].ToString()));
        Printer.PrintPDFDocument(TempFile);
        File.Delete(TempFile);
      }
      catch (Exception e)
      {
        await CreateWindow<Alert>()
          .WithMessage(this.FindResource("Receipt_InvoicePrintException").ToString())
          .WithException(e)
          .ShowDialog(this);
      }
    }

    public async void MailInvoice(Object Sender, RoutedEventArgs Args)
    {
      if (!await CheckCustomer())
      {
        return;
      }
      String MailAddress = await CreateWindow<MailAddressWindow>()
        .InitializeWithMailAddress(CurrentReceipt.order_invoiceMailaddress)
        .ShowDialog<String>(this);
      // Null means the address dialog was cancelled.
      if (MailAddress == null)
      {
        return;
      }
      try
      {
        await CheckNeedsSync();
        JToken Response = await CreateWindow<AwaitAPIWindow>()
          .WithRequest("mailInvoiceForReceipt", new APIParameters
          {
            CurrentReceipt.order_receiptNumber,
            CurrentReceipt.order_deviceId,
            CurrentReceipt.order_timestamp,
            MailAddress
          })
          .WithRequestMessage(this.FindResource("AwaitMessage_SendingInvoice").ToString())
          .WithExceptionMessage(this.FindResource("Receipt_InvoiceSendException").ToString())
          .NonCancellable()
          .ShowDialog<JToken>(this);
        if (Response.Type == JTokenType.Integer && Response.ToObject<Int32>() == -1)
        {
          return;
        }
        dynamic ResponseData = Response.ToObject<dynamic>();
        await CreateWindow<Message>()
          .WithMessage(this.FindResource("Receipt_InvoiceSend").ToString())
          .ShowDialog(this);
        // The invoice number is stored only after the confirmation dialog closes.
        CurrentReceipt.order_invoiceNumber = ResponseData["invoice_invoiceNumber"];
      }
      catch (Exception e)
      {
        await CreateWindow<Alert>()
          .WithMessage(this.FindResource("Receipt_InvoiceSendException").ToString())
          .WithException(e)
          .ShowDialog(this);
      }
    }

  }

}
