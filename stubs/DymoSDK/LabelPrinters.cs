// Stands in for the label printer maker's SDK (not available here), with only what the sticker
// printer driver (IO_Drivers.StickerPrinters.Dymo) calls: the list of label printers and the
// rendering of a label. The label printers are the printers of the print spooler stand-in, the
// folders under $WINSPOOL_DIR (stubs/winspool). A label renders as its text: the text of each
// element of the label document on its own line, then a form feed that ends the label.
using System.Text;
using System.Xml.Linq;

namespace DymoSDK;

public static class LabelPrinters
{
    public static Task<IEnumerable<string>> GetPrintersAsync()
    {
        return Task.Run(() =>
        {
            var Spool = Environment.GetEnvironmentVariable("WINSPOOL_DIR") ?? "";
            return Directory.Exists(Spool)
                ? Directory.GetDirectories(Spool).Select(Path.GetFileName).Order(StringComparer.Ordinal).AsEnumerable()
                : [];
        });
    }

    /// <summary>Throws when the label is not an XML document.</summary>
    public static byte[] RenderLabel(string LabelXml)
    {
        var Lines = XDocument.Parse(LabelXml).DescendantNodes().OfType<XText>()
            .Select(Text => Text.Value.Trim())
            .Where(Text => Text != "");
        return Encoding.UTF8.GetBytes(string.Join("\n", Lines) + "\n\f");
    }
}
