using IO_Drivers.Interfaces;
using IO_Drivers.ReceiptPrinters;
using IO_Tools.ConnectionTypes;

namespace IO_Drivers.CustomerDisplays;

/// <summary>
/// A two-line customer (pole) display speaking the CD5220 command set: ESC t 19 selects code page
/// PC858 (with the euro sign), ESC Q A and ESC Q B, then the text and CR, write the upper and the
/// lower line. Field: LineWidth (characters per line, default 20).
/// </summary>
public class CD5220 : Driver, ICustomerDisplay
{
    private Task LastWrite = Task.CompletedTask;

    public CD5220()
    {
        Drivername = "CD5220 Line Display";
        AvailableConnections = new()
        {
            ConnectionType.RS232,
            ConnectionType.TCP,
            ConnectionType.USB
        };
        AdditionalFields = new[]
        {
            new DriverField { Name = "LineWidth", Type = FieldType.Text }
        };
    }

    public int GetLineWidth()
    {
        int.TryParse(GetDriverFieldValue("LineWidth")?.ToString(), out var Width);
        return Width > 0 ? Width : 20;
    }

    /// <summary>
    /// Each line is cut or padded to the line width; updates reach the display in the order they
    /// were made.
    /// </summary>
    public void Update(string Line1, string Line2)
    {
        var Data = Combine((byte)0x1B, (byte)0x74, (byte)19, (byte)0x1B, (byte)0x51, (byte)0x41, EscPos.TextEncoding.GetBytes(Fit(Line1)), (byte)0x0D,
            (byte)0x1B, (byte)0x51, (byte)0x42, EscPos.TextEncoding.GetBytes(Fit(Line2)), (byte)0x0D);
        LastWrite = LastWrite.ContinueWith(_ => WriteBuffer(Data)).Unwrap();
    }

    private string Fit(string Line)
    {
        var Width = GetLineWidth();
        Line ??= "";
        return Line.Length > Width ? Line[..Width] : Line.PadRight(Width);
    }
}
