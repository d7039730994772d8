/*
 * Tests for receipt layout printing. The first sends a training order through the real ESC/POS
 * driver over a pseudo-terminal and reads the bytes back until the cut. The others swap in
 * CallPrinter, which records printer calls as text, and Layout, which replaces the document
 * markup, so markup handling can be checked without a port. The last test walks a Dataset
 * directly. The SeedDatabase from the constructor supplies the logo file.
 */
using System.Runtime.CompilerServices;
using System.Text;
using CheckoutCore.DAO;
using CheckoutCore.DataHandlers;
using CheckoutCore.Hardware;
using CheckoutCore.Hardware.Implementations;
using IO_Drivers;
using IO_Drivers.Interfaces;
using Newtonsoft.Json.Linq;
using Xunit;

/// <summary>
/// The seed's receipt layout printed by ReceiptParser through the ESC/POS driver, which the till
/// starts over IO_RS232 on a pseudo-terminal; the fake printer reads the bytes.
/// </summary>
[Collection("Seed")]
public class ReceiptPrintTests(SeedDatabase Seed)
{
    /// <summary>
    /// ReadUntil stops at this sequence, so bytes sent after it are never read.
    /// </summary>
    static readonly byte[] Cut = [0x1D, 0x56, 0x41, 3];

    /// <summary>
    /// A training order that is not cancelled: the printed text must carry the training notice and
    /// leave out the cancelled word.
    /// </summary>
    static OrdersDAO TrainingOrder() => new()
    {
        order_training = "Y", order_cancelled = "N", order_receiptNumber = "K1-000042", order_timestamp = "2024-03-05 14:07:00",
        order_locationCompanyname = "Buurtwinkel De Molen", order_account = "Marie Peeters",
        order_currencySymbol = "€", order_currencySymbolLocation = "BEFORE", order_currencyIso = "EUR", order_currencyDecimals = 2,
        order_currencyDecimalSeperator = ",", order_currencyThousandSeperator = ".",
        order_parts = [new() { part_rules = [new() { rule_amount = 2, rule_description = "Croissant", rule_total = 2.6 }] }],
        order_totals = new OrdersTotalsDAO { total_total = 2.6, total_deposit = 0 }
    };

    [Fact]
    public async Task TheReceiptLayoutArrivesAsEscPosAtThePrinter()
    {
        using var Pty = new PtyPair();
        using var Device = Pty.OpenDevice();
        var Printer = CheckoutTestsSetup.SerialDevice("printer", "IO_Drivers.ReceiptPrinters.EscPos", Pty.PosSide);
        // Both functions sit on one device, which is why the receipt driver and the drawer driver
        // are asserted to be the same object.
        Printer.ReceiptFunctionsReceipt = Printer.ReceiptFunctionsCashDrawer = true;
        Printer.AdditionalFields = new() { ["LineWidth"] = "42", ["Logo"] = Seed.SeedFile("png") };
        await Connections.Start([Printer]);
        try
        {
            var Driver = ReceiptPrinters.FetchReceiptPrinters(ReceiptType.Receipt).Single().GetPrinter();
            Assert.Same(Driver, CashDrawers.FetchCashDrawers().Single().GetDrawer());

            // As the till prints a finished sale: the drawer kick goes out with the receipt.
            ((ICashDrawer)Driver).OpenDrawer(false);
            var Parser = new ReceiptParser(1, Driver);
            Parser.Parse(new Dataset(JObject.FromObject(TrainingOrder())));
            Parser.Print();
            var Bytes = await CheckoutTestsSetup.ReadUntil(Device, Cut);

            // The bytes from OpenDrawer come first, because the drawer was kicked before Parse.
            Assert.Equal(new byte[] { 0x1B, 0x70, 0, 25, 250, 0x1B, 0x40 }, Bytes.Take(7));
            var Text = Encoding.GetEncoding(858).GetString(Bytes);
            // The logo is a raster image, the shop's name centred.
            Assert.Contains("\u001Dv0\0", Text);
            var BeforeName = Text[..Text.IndexOf("Buurtwinkel De Molen", StringComparison.Ordinal)];
            // Only alignment commands before the name are looked at. The last of them is the one
            // in effect, and +2 skips its two command characters to reach its argument.
            Assert.Equal('\u0001', BeforeName[BeforeName.LastIndexOf("\u001Ba", StringComparison.Ordinal) + 2]);
            Assert.Contains("K1-000042", Text);
            Assert.Contains("05-03-2024 14:07", Text);
            // This is a regular expression: " +" means one or more spaces, so the test holds
            // whatever padding the line width adds.
            Assert.Matches(@"   2 Croissant +€ 2,60", Text);
            Assert.Contains("OPLEIDING - GEEN GELDIG TICKET", Text);
            Assert.DoesNotContain("GEANNULEERD", Text);
        }
        finally
        {
            Connections.Stop();
        }
        // After Stop, no cash drawer is registered any more.
        Assert.Empty(CashDrawers.FetchCashDrawers());
    }

    /// <summary>Keeps each printer call: text as it is, any other call as {Name:Value}.</summary>
    class CallPrinter : IReceiptPrinter
    {
        /// <summary>
        /// Text is appended raw. Every other call is wrapped as {Name:Value}, with the name taken
        /// from CallerMemberName.
        /// </summary>
        public readonly StringBuilder Out = new();
        void Call(object? Value = null, [CallerMemberName] string Name = "") => Out.Append($"{{{Name}:{Value}}}");
        public void Reset() => Call();
        public void Logo() => Call();
        public void UploadLogo(string Path) { }
        public void Font(ReceiptFont Font) => Call(Font);
        /// <summary>
        /// These widths drive the padding: a cell with width auto in FONT_B fills 16 columns.
        /// </summary>
        public int GetLineWidth(ReceiptFont Font) => Font == ReceiptFont.FONT_A ? 12 : 16;
        public void Align(ReceiptTextAlign Align) => Call(Align);
        public void Bold(bool Enable) => Call(Enable);
        public void Underline(bool Enable) => Call(Enable);
        public void Italic(bool Enable) => Call(Enable);
        public void Inverse(bool Enable) => Call(Enable);
        public void Color(ReceiptColor Color) => Call(Color);
        public void CharWidth(int Width) => Call(Width);
        public void CharHeight(int Height) => Call(Height);
        public void Barcode(BarcodeType Type, string Code, int Width, int Height) => Call(Code);
        public void Image(string Path, int Width, int Height) => Call(Path);
        public void Cut() => Call();
        public void Text(string Text) => Out.Append(Text);
        public void Write() { }
    }

    /// <summary>The seed's receipt document with other markup.</summary>
    class Layout : ReceiptParser
    {
        /// <summary>
        /// The markup is replaced after the base constructor has run, so Parse reads the given Xml.
        /// </summary>
        public Layout(string Xml, IReceiptPrinter Printer) : base(1, Printer) => Document.document_xml = Xml;
    }

    static string Print(string Xml, object Data)
    {
        var Printer = new CallPrinter();
        // Only Parse is called, never Print, so Out holds exactly what parsing sent to the
        // printer.
        new Layout(Xml, Printer).Parse(new Dataset(JObject.FromObject(Data)));
        return Printer.Out.ToString();
    }

    [Fact]
    public void EveryTopLevelNodeOfALayoutIsPrinted()
    {
        var Out = Print("<text>A {{ n }}</text><ds-if statement=\"n &gt; 1\"><text>B</text></ds-if><text>C</text>", new { n = 2 });
        // The output starts with a single Reset, and every text node ends with a newline. With n =
        // 2 the condition "n > 1", escaped as &gt;, is true, so B is printed.
        Assert.Equal("{Reset:}A 2\nB\nC\n", Out);
    }

    [Fact]
    public void InlineStylesEndWithTheirNodeAndCellsKeepTheLineFont()
    {
        var Out = Print("<text>[b][dw]Total</text><text>Next</text><line font=\"b\"><cell width=\"auto\">Cell</cell></line>", new { });
        // The bold and double-width styles are cleared right after their own node, so "Next" is
        // printed plain.
        Assert.Contains("Total\n{Bold:False}{CharWidth:1}Next\n", Out);
        // "Cell" plus 12 spaces makes the 16 columns of FONT_B.
        Assert.EndsWith("{Font:FONT_B}Cell            \n", Out);
    }

    [Fact]
    public void ADatasetReadsFalseAndNegatedNumbersAndWalksItsRecordsAndLists()
    {
        var Data = new Dataset(JObject.Parse("{\"paid\": false, \"total\": 2.5, \"lines\": [{\"name\": \"Brood\"}]}"));
        // A field holding false and the literal false both evaluate false. "-total < 0" negates
        // 2.5.
        Assert.False(Data.EvalStatement("paid"));
        Assert.False(Data.EvalStatement("false"));
        Assert.True(Data.EvalStatement("-total < 0"));
        // The test steps into the single record before walking its list. Once the record is used
        // up, NextDataset returns false.
        Assert.True(Data.NextDataset());
        Data.Repeat("lines", "line");
        Assert.True(Data.Next("line"));
        Assert.Equal("Brood", (string)Data.Get("line.name"));
        Assert.False(Data.Next("line"));
        Assert.False(Data.NextDataset());
    }
}
