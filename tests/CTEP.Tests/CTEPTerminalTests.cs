using System.Runtime.CompilerServices;
using EFTServer;
using EFTServer.Terminal.CTEP;
using Xunit;

/// <summary>
/// The CTEP plug-in driven as its host drives it, against the stand-in terminal. The plug-in
/// listens on the fixed port 9000, so these tests stay in one class and run one after another.
/// </summary>
public class CTEPTerminalTests
{
    [ModuleInitializer]
    internal static void FreshHome()
    {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateTempSubdirectory("ctep-tests-").FullName);
        // The plug-in and these tests block pool threads while they wait: on a machine with few
        // cores the disconnect handler's task could start after the stand-in terminal has
        // reconnected, a second later, and then wait for a connection that already came.
        ThreadPool.SetMinThreads(32, 32);
    }

    sealed class Host : IDisposable
    {
        public readonly CTEPTerminal Terminal = new();
        public readonly List<string> Messages = [];
        public readonly List<EFTReceipt> Receipts = [];

        public Host()
        {
            Terminal.OnDisplayMessage = (_, message, _, _) => { lock (Messages) Messages.Add(message); };
            Terminal.OnPrintReceipt = (_, receipt) => Receipts.Add(receipt);
            Terminal.Init("CTEP", null, new Configuration(), false, null).Wait();
            Assert.True(Terminal.Connect(new CancellationTokenSource(TimeSpan.FromSeconds(30)).Token).Result);
        }

        public TransactionResult Pay(int cents, string receiptNumber) =>
            Terminal.SendPayment(cents, new Bucket(receiptNumber), CancellationToken.None).WaitAsync(TimeSpan.FromSeconds(60)).Result;

        public void Dispose() => Terminal.Dispose();
    }

    record Bucket(string ReceiptNumber, int ShiftNumber = 7) : IBucket;

    [Fact]
    public void PaymentApprovedPrintsCardAndMerchantReceipts()
    {
        using var host = new Host();
        var result = host.Pay(1250, "R1");
        Assert.Equal((TransactionResultEnum.Success, CardType.BANCONTACT), (result.Result, result.CardType));
        Assert.Equal([ReceiptType.Card, ReceiptType.Merchant], result.Receipts.Select(r => r.Type));
        Assert.Equal(result.Receipts, host.Receipts);
        Assert.All(result.Receipts, r => Assert.Equal("R1", r.Reference));
        Assert.Contains("SALE EUR 12.50", result.Receipts[0].Lines.Select(l => l.Text));
        Assert.Contains("MERCHANT COPY", result.Receipts[1].Lines.Select(l => l.Text));
        // Progress shows in the terminal's own words.
        Assert.Contains("insert card", host.Messages);
    }

    [Fact]
    public void PaymentRefusedFailsWithTheTerminalsReason()
    {
        using var host = new Host();
        var result = host.Pay(1013, "R2");
        Assert.Equal((TransactionResultEnum.Failed, "Rejected - Refused by card"), (result.Result, result.Message));
        Assert.Contains("REFUSED", result.Receipts[0].Lines.Select(l => l.Text));
    }

    [Fact]
    public void SaleCutOffByADisconnectIsRecoveredFromTheLastTransaction()
    {
        using var host = new Host();
        // The stand-in drops the link before answering a sale ending in 99 cents and reconnects.
        var result = host.Pay(1299, "R3");
        Assert.Contains(ConfigRes.TerminalDisconnectedWaiting, host.Messages);
        Assert.Equal((TransactionResultEnum.Success, CardType.BANCONTACT), (result.Result, result.CardType));
        Assert.Contains("SALE EUR 12.99", result.Receipts[0].Lines.Select(l => l.Text));
        Assert.True(host.Terminal.Connected);
    }

    [Fact]
    public void ReconciliationReportsTheTotalsPerAcquirerAndService()
    {
        using var host = new Host();
        host.Pay(1250, "R4");
        host.Pay(750, "R5");
        host.Terminal.SendRefund(500, new Bucket("R6"), CancellationToken.None).Wait();

        var report = host.Terminal.ReconciliationReport(new Bucket("R7"), CancellationToken.None).Result;
        Assert.Equal([(2, 20.00m), (1, 5.00m)], report.Cards.OrderByDescending(c => c.Count).Select(c => (c.Count, c.Total)));

        var lines = host.Terminal.SendReconciliation(new Bucket("R7"), CancellationToken.None).Result.Receipts.Single().Lines.Select(l => l.Text).ToList();
        Assert.Equal("Worldline BCMC", lines[4].Trim());
        var sales = lines.IndexOf(lines.First(l => l.Trim() == "Bancontact (saleService)"));
        Assert.Equal("Bedrag" + "20.00EUR".PadLeft(32), lines[sales + 7]);
        Assert.Equal("Transacties" + "2".PadLeft(27), lines[sales + 8]);
    }

    [Fact]
    public void AServiceDisposedTwiceFreesItsNativeHalfOnce()
    {
        var service = new CTEPDotNetLib.Service(9001, null, null);
        service.Dispose();
        service.Dispose();
    }
}
