// What a caller of the Adyen wrapper (006) does: start the library, register the application and
// a terminal, take a payment and print its receipts, refund it by its PSP reference, stop.
// Runs against the library stand-in (stubs/Adyen). Argument: the amount in cents (default 1250;
// see stubs/Adyen/Tender.cs for which amounts are declined or ask a signature).
using EFTServer.Comm.Adyen;

const string Merchant = "ExampleShop";
var amount = args.Length > 0 ? int.Parse(args[0]) : 1250;
var library = new AdyenPosLibrary();
try
{
    library.InitLibrary("AdyenExample", false, true, LoggingFlag.Info);
    var app = await library.RegisterApp(Merchant, "pos", "secret", "AdyenExample");
    Console.WriteLine($"Registered for {string.Join(", ", app.GetMerchants())} in {string.Join(", ", app.GetCurrencies())}");
    var device = await library.RegisterDevice("127.0.0.1", "Till 1");
    Console.WriteLine($"Terminal {device.TerminalInfo.Id} ({device.DeviceName}) registered");

    var transaction = await device.CreateTransaction(new TransactionParams(Merchant, amount, "EUR", TransactionOptions.ReceiptHandler,
        TransactionTypeEnum.GoodsServices, "order-1", "order-1"));
    var completed = new TaskCompletionSource<TransactionProgressInfo>();
    transaction.OnProgress += info => Console.WriteLine($"  {info.TenderState}");
    transaction.OnCheckSignature += info =>
    {
        Console.WriteLine("  signature checked by the cashier: approved");
        transaction.ConfirmSignature(AdyenPosTransaction.ConfirmSignatureEnum.Approved);
    };
    transaction.OnPrintReceipt += receipts =>
    {
        Print(receipts.GetMerchantReceipt());
        Print(receipts.GetCardHolderReceipt());
        transaction.ConfirmPrintReceipt(true);
    };
    transaction.OnCompleted += info => completed.TrySetResult(info);
    var result = await completed.Task;
    Console.WriteLine($"Payment {transaction.TenderReference}: {result.TenderState} {result.RefusalReason}");

    if (result.TenderState == TenderState.APPROVED)
    {
        var refund = await library.CancelOrRefundPspReference(Merchant, result.Payload["pspReference"], "refund-1");
        Console.WriteLine($"Refund of {refund.PspReference}: {refund.Response}");
    }
}
catch (AdyenException e)
{
    Console.WriteLine($"Failed: {e.Message}");
}
finally
{
    library.ExitLibrary();
}

static void Print(AdyenPosReceipt receipt)
{
    Console.WriteLine(new string('-', 40));
    foreach (var line in receipt.ReceiptHeader.Concat(receipt.ReceiptContent).Concat(receipt.ReceiptFooter))
        Console.WriteLine(line);
    Console.WriteLine(new string('-', 40));
}
