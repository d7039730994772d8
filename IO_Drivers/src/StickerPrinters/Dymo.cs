using System.Collections;
using IO_Drivers.Interfaces;
using IO_Tools.ConnectionTypes;

namespace IO_Drivers.StickerPrinters;

/// <summary>
/// A label printer driven through its maker's SDK: the SDK names the label printers and renders
/// each sticker (the LABEL document the till fills in), which goes to the printer as a job through
/// the Printing connection's helper, one job per copy.
/// </summary>
public class Dymo : Driver, IStickerPrinter
{
    public Dymo()
    {
        Drivername = "Dymo Label Printer";
        AvailableConnections = new()
        {
            ConnectionType.Printing
        };
    }

    /// <summary>
    /// The label printers, listed for the Printing connection in place of the system printers.
    /// </summary>
    public static async Task<IEnumerable> GetPrinters()
    {
        return (await DymoSDK.LabelPrinters.GetPrintersAsync())
            .Select(Printer => new ConnectionDevice { Value = Printer, Label = Printer })
            .ToList();
    }

    public async Task PrintSticker(string Sticker, int Copies)
    {
        var Label = DymoSDK.LabelPrinters.RenderLabel(Sticker);
        for (int Copy = 0; Copy < Copies; Copy++)
            await WriteBuffer(Label);
    }
}
