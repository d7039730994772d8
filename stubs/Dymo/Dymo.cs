// Stands in for the label printer maker's integration the till's device settings name
// (IO_Drivers.StickerPrinters.Dymo.GetPrinters, for a Dymo sticker printer driver); that SDK is
// not available. Its printers are looked up among the printers of the print system instead.
using System.Collections;
using System.Linq;
using System.Threading.Tasks;
using IO_Tools.ConnectionTypes;

namespace IO_Drivers.StickerPrinters
{
    public static class Dymo
    {
        /// <summary>The installed printers whose name says DYMO, as the printer list offers them.</summary>
        public static Task<IEnumerable> GetPrinters()
        {
            return Task.Run(() => (IEnumerable)new Printing().GetDevices().Cast<ConnectionDevice>()
                .Where(Printer => Printer.Label.ToUpperInvariant().Contains("DYMO")).ToList());
        }
    }
}
