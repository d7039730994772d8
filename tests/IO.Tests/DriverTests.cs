using IO_Drivers;
using IO_Drivers.CustomerDisplays;
using IO_Drivers.DocumentPrinters;
using IO_Drivers.EFTTerminals;
using IO_Drivers.Interfaces;
using IO_Drivers.StickerPrinters;
using IO_Drivers.WeightScales;
using IO_Tools.ConnectionTypes;
using Xunit;

/// <summary>Each driver on the connection the till gives it, through its helper, against its device stand-in.</summary>
public class DriverTests
{
    /// <summary>
    /// The connection is set before Start, and starting is allowed 20 seconds.
    /// </summary>
    static async Task<T> Started<T>(T driver, IConnectionType connection) where T : Driver
    {
        driver.Connection = connection;
        await driver.Start().WaitAsync(TimeSpan.FromSeconds(20));
        return driver;
    }

    /// <summary>
    /// Completes on the first result callback and ignores the other callback; a result must arrive
    /// within 15 seconds.
    /// </summary>
    static async Task<EFTResponseDetails> Pay(IEFTTerminal terminal, double amount)
    {
        var response = new TaskCompletionSource<EFTResponseDetails>();
        terminal.Transaction(amount, details => response.TrySetResult(details), _ => { });
        return await response.Task.WaitAsync(TimeSpan.FromSeconds(15));
    }

    [Fact]
    public async Task TheLineDisplayShowsBothLinesCutToItsWidth()
    {
        using var pty = new PtyPair();
        using var display = new StandIn("display.py", pty.DeviceSide);
        var driver = await Started(new CD5220(), new RS232 { Port = pty.PosSide });
        try
        {
            driver.Update("Kaas Gouda jong 100 gram", "Totaal  € 12,50");
            // Each line is cut or padded to 20 characters: the first loses gram, and the second
            // gains five trailing spaces.
            display.WaitFor(line => line == "[Kaas Gouda jong 100 ][Totaal  € 12,50     ]");
        }
        finally
        {
            driver.Stop();
        }
    }

    [Fact]
    public async Task TheScaleWeighsWithPriceAndTareAndReportsMotion()
    {
        using var pty = new PtyPair();
        using var scale = new StandIn("scale.py", pty.DeviceSide);
        var driver = await Started(new Dialog06(), new RS232 { Port = pty.PosSide });
        try
        {
            scale.Type("1.255");
            scale.WaitFor(line => line.StartsWith("plate"));
            // The article name, the price 14.90 and the tare 0.005 go to the scale, and 1.255 less
            // the 0.005 tare gives the 1.250 returned.
            var weighed = await driver.GetCurrentWeight("Kaas Gouda jong", 14.90, 0.005);
            // The scale receives the name cut to 13 characters, the price in cents as 1490, and
            // the tare.
            scale.WaitFor(line => line == "article Kaas Gouda jo 1490 0.005");
            Assert.Equal((WeightScaleResponseMessage.Success, 1.250), (weighed.Message, weighed.Weight));

            // A weight typed with a leading tilde makes the next weighing end in ScaleInMotion
            // instead of a weight.
            scale.Type("~0.800");
            scale.WaitFor(line => line.StartsWith("plate"));
            Assert.Equal(WeightScaleResponseMessage.ScaleInMotion, (await driver.GetCurrentWeight("Kaas", 14.90)).Message);
        }
        finally
        {
            driver.Stop();
        }
    }

    [Fact]
    public async Task TheStickerPrinterPrintsEachCopyOfTheLabelText()
    {
        // A random suffix keeps printer names and spool folders from clashing between runs.
        var name = "Labels " + Guid.NewGuid().ToString("N")[..8];
        // A folder under WINSPOOL_DIR counts as a printer, as the GetPrinters check shows, and
        // each print job lands in it as a file.
        var folder = Directory.CreateDirectory(Path.Combine(Environment.GetEnvironmentVariable("WINSPOOL_DIR")!, name)).FullName;
        Assert.Contains(name, (await Dymo.GetPrinters()).Cast<ConnectionDevice>().Select(printer => printer.Value));
        var driver = await Started(new Dymo(), new Printing { Printer = name });
        try
        {
            // Two copies of the label give two jobs. Each job holds the texts and the barcode on
            // their own lines and ends with a form feed.
            await driver.PrintSticker("<label width=\"38\">\n<text size=\"small\">Kaas Gouda jong</text>\n<text bold=\"true\">14.90</text>\n<barcode type=\"EAN13\">2100030012506</barcode>\n</label>", 2);
            // Files are sorted by name so the jobs compare in a fixed order.
            var jobs = Directory.GetFiles(folder).Order().Select(File.ReadAllText);
            Assert.Equal(["Kaas Gouda jong\n14.90\n2100030012506\n\f", "Kaas Gouda jong\n14.90\n2100030012506\n\f"], jobs);
        }
        finally
        {
            driver.Stop();
        }
    }

    [Fact]
    public async Task TheDocumentPrinterHandsThePdfToThePrinter()
    {
        var name = "Office " + Guid.NewGuid().ToString("N")[..8];
        var folder = Directory.CreateDirectory(Path.Combine(Environment.GetEnvironmentVariable("WINSPOOL_DIR")!, name)).FullName;
        var pdf = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pdf");
        // The header is followed by bytes that are not valid UTF-8, so the spooled file only
        // matches if the bytes pass through unchanged.
        File.WriteAllBytes(pdf, [.. "%PDF-1.4\n"u8, 0xE2, 0x80, 0x0A]);
        var driver = await Started(new PrinterClass(), new Printing { Printer = name });
        driver.PrintPDFDocument(pdf);
        Assert.Equal(File.ReadAllBytes(pdf), File.ReadAllBytes(Assert.Single(Directory.GetFiles(folder))));
    }

    [Fact]
    public async Task TheEasyCTEPTerminalApprovesAndRefuses()
    {
        using var pty = new PtyPair();
        using var terminal = new StandIn("easyctep.py", pty.DeviceSide);
        var driver = new EasyCTEP();
        // The terminal ID is set as a driver field before the driver starts.
        driver.SetDriverFieldValue("TerminalID", "1234567");
        await Started(driver, new RS232 { Port = pty.PosSide });
        try
        {
            var approved = await Pay(driver, 12.50);
            // An approved 12.50 gives a positive status, the card brand name and the receipt
            // lines.
            Assert.Equal((EFTStatusCode.PositiveMessage, "Bancontact"), (approved.StatusCode, approved.CardBrandName));
            Assert.Equal("SALE EUR 12.50\nAPPROVED", approved.Receipt);
            Assert.Equal(EFTStatusCode.TransactionRefusedByTheCardInEmvMode, (await Pay(driver, 10.13)).StatusCode);
        }
        finally
        {
            driver.Stop();
        }
    }

    [Fact]
    public async Task TheVICTerminalApprovesOverTheNetwork()
    {
        using var terminal = new StandIn("vic.py", "tcp:0");
        var driver = await Started(new VIC(), new TCP { Hostname = "127.0.0.1", Port = terminal.Port });
        try
        {
            var approved = await Pay(driver, 12.50);
            Assert.Equal((EFTStatusCode.PositiveMessage, "SALE EUR 12.50\nAPPROVED"), (approved.StatusCode, approved.Receipt));
        }
        finally
        {
            driver.Stop();
        }
    }

    [Fact]
    public void TheDatalogicScannerTrimsOnlyTheLabelIdentifier()
    {
        // DatalogicResponse is called directly, so no connection or helper is needed.
        var scanner = new IO_Drivers.BarcodeScanners.Datalogic();
        var scans = new List<(BarcodeType, string)>();
        scanner.BarcodeScanned += (_, args) => scans.Add((args.Type, args.Barcode));
        scanner.DatalogicResponse(scanner, new IO_Tools.ProcessDataReceivedEventArgs { Buffer = "%A123B"u8.ToArray() });
        scanner.DatalogicResponse(scanner, new IO_Tools.ProcessDataReceivedEventArgs { Buffer = "FF12345670"u8.ToArray() });
        // The leading identifier, % in the first scan and FF in the second, is cut off and sets
        // the barcode type; the rest of the code is kept whole.
        Assert.Equal([(BarcodeType.CodaBar, "A123B"), (BarcodeType.EAN_8, "12345670")], scans);
    }
}
