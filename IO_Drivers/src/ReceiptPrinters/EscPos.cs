using System.Text;
using BigGustave;
using IO_Drivers.Interfaces;
using IO_Tools.ConnectionTypes;

namespace IO_Drivers.ReceiptPrinters;

/// <summary>
/// A receipt printer speaking ESC/POS. Every call adds its bytes to a buffer that Write sends
/// through the connection's helper; a cash drawer on the printer's kick connector opens the same
/// way. Fields: LineWidth (characters per line in font A, default 48) and Logo (a PNG file).
/// </summary>
public class EscPos : Driver, IReceiptPrinter, ICashDrawer
{
    private readonly List<byte> Buffer = new();
    private Task LastWrite = Task.CompletedTask;
    private int Width = 1;
    private int Height = 1;
    private bool ListenToDrawer;
    /// <summary>Code page PC858 (ESC t 19), which the line display (CD5220) uses as well.</summary>
    internal static readonly Encoding TextEncoding;

    static EscPos()
    {
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        TextEncoding = Encoding.GetEncoding(858);
    }

    public EscPos()
    {
        Drivername = "ESC/POS Receipt Printer";
        AvailableConnections = new()
        {
            ConnectionType.RS232,
            ConnectionType.TCP,
            ConnectionType.USB,
            ConnectionType.Printing
        };
        AdditionalFields = new[]
        {
            new DriverField { Name = "LineWidth", Type = FieldType.Text },
            new DriverField { Name = "Logo", Type = FieldType.Text }
        };
    }

    private void Add(params byte[] Bytes) => Buffer.AddRange(Bytes);

    /// <summary>ESC @, then code page PC858 (Western European with the euro sign).</summary>
    public void Reset()
    {
        Add(0x1B, 0x40, 0x1B, 0x74, 19);
        Width = Height = 1;
    }

    public void Logo()
    {
        var File = GetDriverFieldValue("Logo")?.ToString() ?? "";
        if (File != "")
            Image(File, 0, 0);
    }

    public void UploadLogo(string Path) => SetDriverFieldValue("Logo", Path);

    public void Font(ReceiptFont Font)
    {
        if (Font != ReceiptFont.AUTO)
            Add(0x1B, 0x4D, (byte)Font);
    }

    /// <summary>Fonts B to D are narrower: four characters of them take the room of three of A.</summary>
    public int GetLineWidth(ReceiptFont Font)
    {
        int.TryParse(GetDriverFieldValue("LineWidth")?.ToString(), out var FontAWidth);
        FontAWidth = FontAWidth > 0 ? FontAWidth : 48;
        return Font is ReceiptFont.FONT_A or ReceiptFont.AUTO ? FontAWidth : FontAWidth * 4 / 3;
    }

    public void Align(ReceiptTextAlign Align)
    {
        if (Align != ReceiptTextAlign.AUTO)
            Add(0x1B, 0x61, (byte)Align);
    }

    public void Bold(bool Enable) => Add(0x1B, 0x45, (byte)(Enable ? 1 : 0));

    public void Underline(bool Enable) => Add(0x1B, 0x2D, (byte)(Enable ? 1 : 0));

    /// <summary>ESC/POS has no italic print mode: nothing is sent.</summary>
    public void Italic(bool Enable) { }

    public void Inverse(bool Enable) => Add(0x1D, 0x42, (byte)(Enable ? 1 : 0));

    public void Color(ReceiptColor Color)
    {
        if (Color != ReceiptColor.AUTO)
            Add(0x1B, 0x72, (byte)Color);
    }

    public void CharWidth(int Width)
    {
        this.Width = System.Math.Clamp(Width, 1, 8);
        Add(0x1D, 0x21, (byte)(((this.Width - 1) << 4) | (Height - 1)));
    }

    public void CharHeight(int Height)
    {
        this.Height = System.Math.Clamp(Height, 1, 8);
        Add(0x1D, 0x21, (byte)(((Width - 1) << 4) | (this.Height - 1)));
    }

    /// <summary>
    /// Width is the share of the line (in percent) the barcode may take, Height its height in dots;
    /// the code is printed below it. Types without a linear ESC/POS symbology print as CODE128.
    /// </summary>
    public void Barcode(BarcodeType Type, string Code, int Width, int Height)
    {
        byte Symbology = Type switch
        {
            BarcodeType.UPC_A => 65, BarcodeType.UPC_E => 66, BarcodeType.EAN_13 => 67, BarcodeType.EAN_8 => 68,
            BarcodeType.Code39 => 69, BarcodeType.ITF => 70, BarcodeType.CodaBar => 71, BarcodeType.Code93 => 72,
            _ => 73
        };
        var Data = TextEncoding.GetBytes(Symbology == 73 ? "{B" + Code : Code);
        // A CODE128 symbol takes 11 modules per character plus start, check and stop (35 modules).
        int Modules = Symbology == 73 ? Data.Length * 11 + 13 : Data.Length * 11;
        int Module = System.Math.Clamp(GetLineWidth(ReceiptFont.FONT_A) * 12 * Width / 100 / System.Math.Max(Modules, 1), 1, 6);
        Add(0x1D, 0x48, 2, 0x1D, 0x68, (byte)System.Math.Clamp(Height, 1, 255), 0x1D, 0x77, (byte)Module);
        Add(0x1D, 0x6B, Symbology, (byte)Data.Length);
        Add(Data);
        Add(0x0A);
    }

    /// <summary>
    /// Prints a PNG as a raster image (GS v 0), dark pixels black. A Width or Height of 0 keeps the
    /// image's own; the image is narrowed to the paper when wider.
    /// </summary>
    public void Image(string Path, int Width, int Height)
    {
        Png Picture;
        using (var Stream = File.OpenRead(Path))
            Picture = Png.Open(Stream);
        Width = Width > 0 ? Width : Picture.Width;
        Height = Height > 0 ? Height : Picture.Height;
        int MaxWidth = GetLineWidth(ReceiptFont.FONT_A) * 12;
        if (Width > MaxWidth)
        {
            Height = Height * MaxWidth / Width;
            Width = MaxWidth;
        }
        int RowBytes = (Width + 7) / 8;
        Add(0x1D, 0x76, 0x30, 0, (byte)(RowBytes % 256), (byte)(RowBytes / 256), (byte)(Height % 256), (byte)(Height / 256));
        for (int Y = 0; Y < Height; Y++)
        {
            var Row = new byte[RowBytes];
            for (int X = 0; X < Width; X++)
            {
                var Pixel = Picture.GetPixel(X * Picture.Width / Width, Y * Picture.Height / Height);
                if (Pixel.A > 127 && Pixel.R * 299 + Pixel.G * 587 + Pixel.B * 114 < 128000)
                    Row[X / 8] |= (byte)(0x80 >> (X % 8));
            }
            Add(Row);
        }
    }

    /// <summary>Feeds the paper past the cutter and cuts.</summary>
    public void Cut() => Add(0x1D, 0x56, 0x41, 3);

    public void Text(string Text) => Add(TextEncoding.GetBytes(Text));

    /// <summary>
    /// Sends the buffer; writes go out in the order Write was called.
    /// </summary>
    public void Write()
    {
        var Data = Buffer.ToArray();
        Buffer.Clear();
        LastWrite = LastWrite.ContinueWith(_ => WriteBuffer(Data)).Unwrap();
        if (ListenToDrawer)
        {
            ListenToDrawer = false;
            LastWrite = LastWrite.ContinueWith(_ => WatchDrawer()).Unwrap();
        }
    }

    /// <summary>
    /// Queues a pulse on drawer connector pin 2 (ESC p); Write sends it. With the listener the
    /// drawer is watched after that Write: DrawerOpened, then DrawerClosed.
    /// </summary>
    public void OpenDrawer(bool WithEventListener)
    {
        Add(0x1B, 0x70, 0, 25, 250);
        ListenToDrawer |= WithEventListener;
    }
}
