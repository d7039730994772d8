namespace IO_Drivers;

/// <summary>
/// Provides a <see cref="DrawerClosedEventHandler">DrawerClosedEventHandler's</see> data
/// </summary>
public delegate void DrawerClosedEventHandler(object Sender, EventArgs Args);

/// <summary>
/// Provides a <see cref="DrawerOpenedEventHandler">DrawerOpenedEventHandler's</see> data
/// </summary>
public delegate void DrawerOpenedEventHandler(object Sender, EventArgs Args);

/// <summary>
/// Provides a <see cref="PaperStateChangeEvent">PaperPaperStateChangeEvent's</see> data
/// </summary>
public delegate void PaperStateChangeEvent(object Sender, PaperStateChangeEventArgs Args);

/// <summary>
/// Provides a <see cref="BarcodeScanner">BarcodeScannerHandler's</see> data
/// </summary>
public delegate void BarcodeScannedEventHandler(object Sender, BarcodeScannedEventArgs Args);

/// <summary>
/// Provides the availability status to <see cref="OptionalDriverFeatures.DriverAvailabilityCheck">Check Driver Available</see>
/// </summary>
public delegate bool DriverAvailabilityCheck(String Driver);

public class BarcodeScannedEventArgs : EventArgs
{
    public string Barcode = "";
    public BarcodeType Type;
}

public class PaperStateChangeEventArgs : EventArgs
{
    public PaperState State;
}
