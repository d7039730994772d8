namespace IO_Drivers;

using System;

/// <summary>
/// All possible barcode types a barcode scanner can identify.
/// Certain barcode scanners are only able to identify a subset of these barcodes.
/// </summary>
[Flags]
public enum BarcodeType
{
    /// <summary>
    /// Barcode type has not been identified
    /// </summary>
    Unknown = 0,
    CodaBar = 1,
    Code128 = 2,
    Code39 = 4,
    Code93 = 8,
    DataBar = 16,
    DataBarExpanded = 32,
    DataMatrix = 64,
    EAN_13 = 128,
    EAN_8 = 256,
    ITF = 512,
    MaxiCode = 1024,
    QR_Code = 2048,
    Rss14 = 4096,
    UPC_A = 8192,
    UPC_E = 16384,
}

/// <summary>
/// Determines the state paper is currently in on the device
/// </summary>
public enum PaperState {
    /// Paper is present and not near the end
    Present,
    /// Paper is not present
    NotPresent,
    /// Paper is present but close to not being present
    NearEnd,
}

/// <summary>
/// Represents the available option types to be represented in the driver options.
/// </summary>
public enum FieldType
{
    /// Text entry
    Text = 0,
    /// List of options selection
    Select = 1,
    /// Checkbox option
    Checkbox = 2,
}
