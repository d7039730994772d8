/*
 * Tests that drive the payment wrapper end to end. Ready initialises the library in test mode,
 * then registers the app and a device. Payment builds tender parameters whose amount in cents also
 * names the reference. Complete attaches handlers that act as the till and waits for the tender to
 * end. The module initializer runs before any test, so its settings hold for all of them.
 */
using System.Runtime.CompilerServices;
using EFTServer.Comm.Adyen;
using Xunit;
using Signature = EFTServer.Comm.Adyen.AdyenPosTransaction.ConfirmSignatureEnum;

// The wrapper (006) against the library stand-in (stubs/Adyen): amounts ending in 13 are declined,
// card amounts ending in 50 ask a signature.
public class AdyenTests
{
    /// <summary>
    /// The same account name has to reach RegisterApp, every tender and the refund calls.
    /// </summary>
    const string Merchant = "TestShop";

    /// <summary>
    /// A module initializer runs once, when the test assembly loads and before any test method.
    /// </summary>
    [ModuleInitializer]
    internal static void FreshConfig()
    {
        // Each run gets a newly created temporary directory as XDG_CONFIG_HOME, so nothing left
        // from earlier runs is reused.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateTempSubdirectory("adyen-tests").FullName);
        // Each wrapper call holds a pool thread until its callback (Taskhelper): on a machine with
        // few cores a new one may start later than the stand-in shopper takes to present the card,
        // and the tender's events would pass before the test listens.
        ThreadPool.SetMinThreads(32, 32);
    }

    /// <summary>
    /// InitLibrary is asserted true with the test-environment flag, the third argument, set.
    /// RegisterApp is awaited before RegisterDevice is called.
    /// </summary>
    static async Task<(AdyenPosLibrary, AdyenPosDevice)> Ready()
    {
        var library = new AdyenPosLibrary();
        Assert.True(library.InitLibrary("Tests", false, true, LoggingFlag.Info));
        await library.RegisterApp(Merchant, "pos", "secret", "Tests");
        return (library, await library.RegisterDevice("127.0.0.1", "Till"));
    }

    /// <summary>
    /// For example, Payment(1000) gives 1000 cents in EUR with reference "ref-1000".
    /// </summary>
    static TransactionParams Payment(int cents) =>
        new(Merchant, cents, "EUR", TransactionOptions.ReceiptHandler, TransactionTypeEnum.GoodsServices, "ref-" + cents, "order");

    /// <summary>Follows a tender to its end as a till does: answers the signature check, prints and confirms receipts.</summary>
    static async Task<(TransactionProgressInfo Result, List<AdyenPosReceipts> Receipts)> Complete(AdyenPosTransaction tx, Signature signature = Signature.Declined)
    {
        // Receipts are collected in the order OnPrintReceipt fires, and each is confirmed at once.
        // Signature checks are answered Declined unless the caller passes another answer.
        var receipts = new List<AdyenPosReceipts>();
        var done = new TaskCompletionSource<TransactionProgressInfo>();
        tx.OnCheckSignature += _ => tx.ConfirmSignature(signature);
        tx.OnPrintReceipt += r => { receipts.Add(r); tx.ConfirmPrintReceipt(true); };
        // TrySetResult is used because SetResult would throw if OnCompleted were raised a second
        // time.
        tx.OnCompleted += info => done.TrySetResult(info);
        // WaitAsync throws TimeoutException after 20 seconds, so a tender that never completes
        // fails the test instead of hanging it.
        return (await done.Task.WaitAsync(TimeSpan.FromSeconds(20)), receipts);
    }

    /// <summary>
    /// Header, content and footer are joined in that order, so indexes from either end count across
    /// the whole receipt.
    /// </summary>
    static List<string> Lines(AdyenPosReceipt r) => r.ReceiptHeader.Concat(r.ReceiptContent).Concat(r.ReceiptFooter).ToList();

    [Fact]
    public void InitFailuresRaiseTheLibraryMessage()
    {
        // A live environment (third argument false) is refused with code 6. An empty app name puts
        // "Invalid parameter" in both Message and LibResult.
        var live = Assert.Throws<AdyenException>(() => new AdyenPosLibrary().InitLibrary("Tests", false, false, LoggingFlag.Info));
        Assert.Equal(("Only the test environment is available", 6), (live.Message, live.LibResultCode));
        var unnamed = Assert.Throws<AdyenException>(() => new AdyenPosLibrary().InitLibrary("", false, true, LoggingFlag.Info));
        Assert.Equal(("Invalid parameter", "Invalid parameter"), (unnamed.Message, unnamed.LibResult));
        var library = new AdyenPosLibrary();
        Assert.True(library.InitLibrary("Tests", false, true, LoggingFlag.Error));
        Assert.True(library.InitLibrary("Tests", false, true, LoggingFlag.Error)); // 5, already running, counts as success
    }

    [Fact]
    public async Task ApprovedPaymentHandsOverItsReceipts()
    {
        var (library, device) = await Ready();
        var onDevice = new List<AdyenPosReceipts>();
        // The device-level event is asserted to fire once, alongside the transaction's own receipt
        // event.
        device.OnPrintReceipt += onDevice.Add;
        var tx = await device.CreateTransaction(Payment(1000));
        var (result, receipts) = await Complete(tx);

        Assert.Equal(TenderState.APPROVED, result.TenderState);
        Assert.Equal("", result.RefusalReason);
        Assert.Equal(tx.TenderReference, result.Payload["tenderReference"]);
        Assert.Same(tx, device.CurrentTransaction);
        Assert.Single(onDevice);
        var receipt = Assert.Single(receipts);
        Assert.Equal(ReceiptTypes.Payment, receipt.ReceiptType);
        Assert.Equal(TenderState.PRINT_RECEIPT, receipt.GetResponseHeader().TenderState);
        var lines = Lines(receipt.GetCardHolderReceipt());
        // Lines are padded to 40 columns. "TOTAL" is left-aligned in 31 columns, and with "EUR
        // 10.00" (9 characters) the line comes to 40. The <B> and <N> markers stay in the text.
        Assert.Equal("Till".PadRight(40), lines[0]);
        Assert.Contains($"<B>{"TOTAL",-31}EUR 10.00<N>", lines);
        Assert.Contains($"{"PSP reference",-24}{result.Payload["pspReference"]}", lines);
        Assert.Equal("CARDHOLDER COPY".PadRight(40), lines[^2]);
        library.ExitLibrary();
    }

    [Fact]
    public async Task PaymentOfAnAmountEndingIn13IsDeclined()
    {
        var (_, device) = await Ready();
        var (result, receipts) = await Complete(await device.CreateTransaction(Payment(1013)));
        // Because 1013 ends in 13, the tender is declined with reason "Refused" and no
        // pspReference. The merchant copy shows "Result" padded to 32 columns and then DECLINED.
        Assert.Equal((TenderState.DECLINED, "Refused"), (result.TenderState, result.RefusalReason));
        Assert.False(result.Payload.ContainsKey("pspReference"));
        Assert.Contains($"<B>{"Result",-32}DECLINED<N>", Lines(receipts[0].GetMerchantReceipt()));
    }

    [Fact]
    public async Task SignatureConfirmedByTheCashierApprovesThePayment()
    {
        var (_, device) = await Ready();
        // Because 2050 ends in 50, a signature is asked for. Answering Approved gives APPROVED and
        // a "Signature checked" line on the merchant copy.
        var (result, receipts) = await Complete(await device.CreateTransaction(Payment(2050)), Signature.Approved);
        Assert.Equal(TenderState.APPROVED, result.TenderState);
        Assert.Contains("Signature checked".PadRight(40), Lines(receipts[0].GetMerchantReceipt()));
    }

    [Fact]
    public async Task GiftCardLoadShowsInItsBalance()
    {
        var (_, device) = await Ready();
        // The same parameters are used for the load and the balance inquiry, so the balance is
        // read on the card that was just loaded.
        var card = new GiftcardParams { MerchantAccount = Merchant, CardType = "giftcard", CardNumber = "6000111122223333", AmountCurrency = "EUR", AmountValue = 2500, Reference = "load-1" };
        var (load, receipts) = await Complete(await device.GiftCardLoad(card));
        Assert.Equal(TenderState.APPROVED, load.TenderState);
        Assert.Equal(ReceiptTypes.GiftCard, receipts[0].ReceiptType);
        var (balance, _) = await Complete(await device.GiftCardBalanceInquiry(card));
        // The balance comes back as the string "2500", in cents like the load amount.
        Assert.Equal("2500", balance.Payload["balanceValue"]);
    }

    [Fact]
    public async Task StoreReportListsTheTerminalsTender()
    {
        var (_, device) = await Ready();
        var tx = await device.CreateTransaction(Payment(1000));
        var (paid, _) = await Complete(tx);
        var report = await device.GetTxStoreReport("", 5);
        Assert.Equal(1, report.GetReportCount());
        // Report entries are numbered from 1, so after one tender GetReport(1) is the only entry.
        // GetAmount returns the value and fills the currency through its ref argument.
        var entry = report.GetReport(1);
        Assert.Equal((tx.TenderReference, paid.Payload["pspReference"], "APPROVED"), (entry.GetTenderReference(), entry.GetPSPReference(), entry.GetState()));
        object currency = null;
        Assert.Equal((1000, "EUR"), (entry.GetAmount(ref currency), currency));
        Assert.Equal(ReceiptTypes.Payment, entry.GetReceipt(1).ReceiptType);
    }

    [Fact]
    public async Task PaymentIsRefundedOnceByItsPspReference()
    {
        var (library, device) = await Ready();
        var (paid, _) = await Complete(await device.CreateTransaction(Payment(1000)));
        var psp = paid.Payload["pspReference"];
        // The first refund returns the payment's own PSP reference. A second refund under a new
        // reference throws with PspResultCode 3.
        Assert.Equal(psp, (await library.CancelOrRefundPspReference(Merchant, psp, "refund-1")).PspReference);
        var again = await Assert.ThrowsAsync<AdyenException>(() => library.CancelOrRefundPspReference(Merchant, psp, "refund-2"));
        Assert.Equal((3, "Already cancelled or refunded"), (again.PspResultCode, again.PspResult));
    }

    [Fact]
    public async Task CancelledTenderEndsCancelled()
    {
        var (_, device) = await Ready();
        var tx = await device.CreateTransaction(Payment(1000));
        var done = new TaskCompletionSource<TransactionProgressInfo>();
        // The listener is attached before cancelling, so the completion cannot be raised before
        // the test listens.
        tx.OnCompleted += info => done.TrySetResult(info);
        // Cancelling right after creation returns 0, and the tender still ends through
        // OnCompleted.
        Assert.Equal(0, tx.CancelTransaction());
        Assert.Equal(TenderState.CANCELLED, (await done.Task.WaitAsync(TimeSpan.FromSeconds(20))).TenderState);
    }
}
