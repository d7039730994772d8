using System.Reflection;
using IO_Tools.ConnectionTypes;

namespace IO_Drivers;

/// <summary>
/// A device driver: the helper process of its connection plus what the till reads about it (its
/// name, the connections it supports, its extra settings) and the events devices raise.
/// </summary>
public abstract class Driver : IO_Tools.Process
{
    /// <summary>
    /// Asked for every driver type (by full type name) before it is offered; the till sets it to
    /// its module check. Without one every driver is offered.
    /// </summary>
    public static DriverAvailabilityCheck AvailabilityCheck;

    public string Drivername { get; protected set; } = "";
    public AvailableConnections AvailableConnections { get; protected set; } = new();
    public DriverField[] AdditionalFields { get; protected set; } = [];

    private readonly Dictionary<string, object> DriverFieldValues = new();

    public event BarcodeScannedEventHandler BarcodeScanned;
    public event DrawerOpenedEventHandler DrawerOpened;
    public event DrawerClosedEventHandler DrawerClosed;

    /// <summary>
    /// The device the driver talks to, as its connection names it (port, host:port, printer).
    /// </summary>
    public string Identifier => Connection?.GetIdentifier() ?? "";

    public object? GetDriverFieldValue(string Name)
    {
        return DriverFieldValues.TryGetValue(Name, out var Value) ? Value : null;
    }

    public void SetDriverFieldValue(string Name, object Value)
    {
        DriverFieldValues[Name] = Value;
    }

    protected void BarcodeReceived(BarcodeType Type, string Barcode)
    {
        BarcodeScanned?.Invoke(this, new BarcodeScannedEventArgs { Barcode = Barcode, Type = Type });
    }

    protected void DrawerOpenedReceived() => DrawerOpened?.Invoke(this, EventArgs.Empty);

    protected void DrawerClosedReceived() => DrawerClosed?.Invoke(this, EventArgs.Empty);

    /// <summary>
    /// Polls the ESC/POS status (DLE EOT 1) for at most ten minutes; a LOW drawer sensor (bit 2
    /// off) is taken as open. Without an answer the watch ends.
    /// </summary>
    protected async Task WatchDrawer()
    {
        bool Opened = false;
        for (var Until = DateTime.Now.AddMinutes(10); DateTime.Now < Until; await Task.Delay(250))
        {
            var Status = await WriteBuffer([0x10, 0x04, 0x01], 1, 1000);
            if (Status.Length == 0)
                return;
            bool Open = (Status[0] & 0x04) == 0;
            if (Open && !Opened)
                DrawerOpenedReceived();
            if (!Open && Opened)
            {
                DrawerClosedReceived();
                return;
            }
            Opened = Open;
        }
    }

    /// <summary>
    /// The drivers in this assembly for a device type tag (BarcodeScanner, ReceiptPrinter, ...):
    /// every driver implementing the interface I&lt;tag&gt; that passes the availability check.
    /// </summary>
    public static IEnumerable<DriverDetails> GetDrivers(string DeviceType)
    {
        return typeof(Driver).Assembly.GetTypes()
            .Where(Type => !Type.IsAbstract && typeof(Driver).IsAssignableFrom(Type) && Type.GetInterface("I" + DeviceType) != null)
            .Where(Type => AvailabilityCheck?.Invoke(Type.FullName!) ?? true)
            .Select(Type => (Driver)Activator.CreateInstance(Type)!)
            .Select(Instance => new DriverDetails
            {
                Value = Instance.GetType().FullName!,
                Label = Instance.Drivername,
                AdditionalFields = Instance.AdditionalFields
            })
            .ToList();
    }
}

/// <summary>
/// A driver as the device settings list it: Value is the type name the till creates, Label its
/// Drivername.
/// </summary>
public class DriverDetails
{
    public string Value { get; set; } = "";
    public string Label { get; set; } = "";
    public DriverField[] AdditionalFields { get; set; } = [];

    public override string ToString() => Label;
}

/// <summary>
/// An extra setting a driver asks for; its value reaches the driver through SetDriverFieldValue.
/// </summary>
public class DriverField
{
    public string Name { get; set; } = "";
    public FieldType Type { get; set; } = FieldType.Text;
}

/// <summary>
/// Base of the drivers that print whole documents (IDocumentPrinter).
/// </summary>
public abstract class DocumentPrinter : Driver
{
}
