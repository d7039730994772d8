/*
 * Turns the output of a Datalogic scanner into typed barcodes. The constructor attaches
 * DatalogicResponse to DataReceived and sets DataDelimiter to 0x0D. For each received buffer, the
 * handler reads the identifier prefix in front of the data, picks a BarcodeType, strips the
 * prefix, and passes both to BarcodeReceived. EnableScanner, DisableScanner and Beep each write a
 * single command byte through WriteBuffer.
 */
using IO_Drivers.Interfaces;
using IO_Tools;
using IO_Tools.ConnectionTypes;

namespace IO_Drivers.BarcodeScanners;

public class Datalogic : Driver, IBarcodeScanner
{
    public Datalogic()
    {
        Drivername = "Datalogic Barcode Scanner";
        AvailableConnections = new ()
        {
            ConnectionType.TCP,
            ConnectionType.RS232,
            ConnectionType.USB
        };
        DataDelimiter = 0x0D;

        // The handler is attached at construction, so every instance reports scans without further
        // setup.
        DataReceived += DatalogicResponse;
    }

    public void DatalogicResponse(object Sender, ProcessDataReceivedEventArgs Args)
    {
        string Buffer = IO_Tools.Convert.BytesToPlainText(Args.Buffer);
        BarcodeType ScanType = BarcodeType.Unknown;
        // Two-character prefixes are the default, and the one-character prefixes below lower this
        // to 1. An unmatched prefix still loses two characters and is reported as Unknown.
        int NumberOfCharsToTrim = 2;

        if (Buffer.Substring(0, 1) == "A")
        {
            NumberOfCharsToTrim = 1;
            ScanType = BarcodeType.UPC_A;
        }
        else if (Buffer.Substring(0, 1) == "E")
        {
            NumberOfCharsToTrim = 1;
            ScanType = BarcodeType.UPC_E;
        }
        else if (Buffer.Substring(0, 1) == "F" && Buffer.Substring(0, 2) != "FF")
        {
            NumberOfCharsToTrim = 1;
            ScanType = BarcodeType.EAN_13;
        }
        else if (Buffer.Substring(0, 1) == "%")
        {
            NumberOfCharsToTrim = 1;
            ScanType = BarcodeType.CodaBar;
        }
        else if (Buffer.Substring(0, 1) == "&")
        {
            NumberOfCharsToTrim = 1;
            ScanType = BarcodeType.Code93;
        }
        else
        {
            // These codes are upper-cased first, so they match in either case ("qr…" gives
            // QR_Code). The single-character tests above are case-sensitive.
            switch (Buffer.Substring(0, 2).ToUpper())
            {
                case "FF":
                    ScanType = BarcodeType.EAN_8;
                    break;
                case "R4":
                    ScanType = BarcodeType.DataBar;
                    break;
                case "RX":
                    ScanType = BarcodeType.DataBarExpanded;
                    break;
                case "B1":
                    ScanType = BarcodeType.Code39;
                    break;
                case "B2":
                    ScanType = BarcodeType.ITF;
                    break;
                case "B3":
                    ScanType = BarcodeType.Code128;
                    break;
                case "QR":
                    ScanType = BarcodeType.QR_Code;
                    break;
                case "DM":
                    ScanType = BarcodeType.DataMatrix;
                    break;
            }
        }

        // "B3ABC-123" yields Code128 and "ABC-123". "A012345678905" yields UPC_A and
        // "012345678905".
        BarcodeReceived(ScanType, Buffer.Substring(NumberOfCharsToTrim));
    }
    
    public void EnableScanner()
    {
        // Each scanner command is one byte, written as-is with no framing or delimiter.
        WriteBuffer(new byte[] { System.Convert.ToByte('E') });
    }

    public void DisableScanner()
    {
        WriteBuffer(new byte[] { System.Convert.ToByte('D') });
    }

    public async void Beep()
    {
        WriteBuffer(new byte[] { System.Convert.ToByte('\x01') });
    }
}
