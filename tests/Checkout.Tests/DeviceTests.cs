/*
 * Tests for the scanner and cash drawer layers, whose events are static. The scanner test plays
 * the hardware from the far side of a pseudo-terminal while Connections drives the serial side.
 * The unregister test calls the drivers directly, without any port. Both classes share the
 * "Devices" collection, so xUnit never runs them in parallel on those shared events.
 */
using System.Runtime.CompilerServices;
using CheckoutCore.Hardware;
using CheckoutCore.Hardware.Implementations;
using IO_Drivers;
using Xunit;

public static class CheckoutTestsSetup
{
    [ModuleInitializer]
    internal static void Init()
    {
        // The prefix keeps these directories apart from other test assemblies' temporary folders.
        var root = Directory.CreateTempSubdirectory("checkout-tests-").FullName;
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", root);
    }

    /// <summary>A device on a pseudo-terminal as DeviceWindow stores it.</summary>
    public static HardwareDeviceObject SerialDevice(string Id, string Driver, string Port) => new()
    {
        DeviceId = Id, Driver = Driver, ConnectionType = "RS232", RS232Port = Port,
        RS232Baudrate = 9600, RS232Databits = 8, RS232Stopbits = 1, RS232Parity = "NONE"
    };

    /// <summary>Reads from the device until the bytes end with the given ones.</summary>
    public static async Task<byte[]> ReadUntil(Stream Device, byte[] End)
    {
        var Received = new List<byte>();
        var Chunk = new byte[4096];
        // Reading continues until at least End.Length bytes have arrived and the last of them
        // equal End. For example, with End = [E], "xyE" stops the loop. Each read waits at most 30
        // seconds and then throws TimeoutException.
        while (Received.Count < End.Length || !Received.TakeLast(End.Length).SequenceEqual(End))
        {
            int Read = await Device.ReadAsync(Chunk).AsTask().WaitAsync(TimeSpan.FromSeconds(30));
            Received.AddRange(Chunk.Take(Read));
        }
        return Received.ToArray();
    }
}

[Collection("Devices")]
public class ScannerTests
{
    [Fact]
    public async Task ADatalogicLabelIsScannedWithItsCodeAndType()
    {
        using var Pty = new PtyPair();
        using var Device = Pty.OpenDevice();
        var Scanner = CheckoutTestsSetup.SerialDevice("scanner", "IO_Drivers.BarcodeScanners.Datalogic", Pty.PosSide);
        Scanner.ScannerFunctionsArticles = true;
        var Scanned = new TaskCompletionSource<CheckoutCore.Hardware.Implementations.BarcodeScannedEventArgs>();
        BarcodeScanners.BarcodeScanned += (Sender, Args) => Scanned.TrySetResult(Args);
        // Connections is started before the scanner is enabled, and stopped in finally so the port
        // is released even when an assertion fails.
        await Connections.Start([Scanner]);
        try
        {
            BarcodeScanners.EnableScanner(ScanType.Article);
            // The test answers only after the driver has written bytes ending in 'E', so the scan
            // always follows the enable.
            Assert.Equal((byte)'E', (await CheckoutTestsSetup.ReadUntil(Device, [(byte)'E'])).Last());

            // The reply is "F", thirteen digits and a carriage return. The assertions expect the
            // digits without the F, typed as EAN_13.
            Device.Write("F5412345678901\r"u8);
            Device.Flush();
            var Args = await Scanned.Task.WaitAsync(TimeSpan.FromSeconds(10));
            Assert.Equal("5412345678901", Args.Barcode);
            Assert.Equal(BarcodeType.EAN_13, Args.BarcodeType);
            Assert.Equal(ScanType.Article, Args.Type);
        }
        finally
        {
            Connections.Stop();
        }
    }
}

[Collection("Devices")]
public class UnregisterTests
{
    /// <summary>
    /// Calling DrawerOpenedReceived lets the test raise a drawer-open without any hardware.
    /// </summary>
    class HandDrawer : IO_Drivers.CashDrawers.EscPosDrawer
    {
        public void Open() => DrawerOpenedReceived();
    }

    [Fact]
    public void AnUnregisteredScannerOrDrawerRaisesNothing()
    {
        var Scanner = new IO_Drivers.BarcodeScanners.Datalogic();
        var ScannerDevice = new HardwareDeviceObject { DeviceId = "hand-scanner", ScannerFunctionsArticles = true };
        var Drawer = new HandDrawer();
        var DrawerDevice = new HardwareDeviceObject { DeviceId = "hand-drawer" };
        int Scans = 0, Opens = 0;
        // The handlers count only events from this test's devices, because the static events may
        // also carry other registered devices.
        BarcodeScanners.BarcodeScanned += (Sender, Args) => Scans += Args.Device == ScannerDevice ? 1 : 0;
        CashDrawers.DrawerOpened += (Sender, Args) => Opens += Args.Device == DrawerDevice ? 1 : 0;
        BarcodeScanners.EnableScanner(ScanType.Article);
        BarcodeScanners.RegisterBarcodeScanner(ScannerDevice, Scanner);
        CashDrawers.RegisterCashDrawer(DrawerDevice, Drawer);
        void ScanAndOpen()
        {
            // The response handler is called with a ready buffer in place of bytes from a port.
            Scanner.DatalogicResponse(Scanner, new() { Buffer = "F5412345000013"u8.ToArray() });
            Drawer.Open();
        }
        ScanAndOpen();
        BarcodeScanners.UnregisterBarcodeScanner(ScannerDevice);
        CashDrawers.UnregisterCashDrawer(DrawerDevice);
        // The second round comes after unregistering and must raise nothing, so each count stays
        // at 1.
        ScanAndOpen();
        BarcodeScanners.DisableScanner(ScanType.Article);
        Assert.Equal(1, Scans);
        Assert.Equal(1, Opens);
    }
}
