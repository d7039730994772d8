using IO_Drivers.Interfaces;
using IO_Tools.ConnectionTypes;

namespace IO_Drivers.CashDrawers;

/// <summary>
/// A cash drawer on its own drawer interface (serial, network or USB), not on a receipt printer:
/// it takes the ESC/POS drawer kick (ESC p) and reports its sensor through the ESC/POS status
/// (DLE EOT 1).
/// </summary>
public class EscPosDrawer : Driver, ICashDrawer
{
    public EscPosDrawer()
    {
        Drivername = "ESC/POS Cash Drawer";
        AvailableConnections = new()
        {
            ConnectionType.RS232,
            ConnectionType.TCP,
            ConnectionType.USB
        };
    }

    /// <summary>
    /// A pulse on connector pin 2; with the listener the drawer is then watched: DrawerOpened, then
    /// DrawerClosed.
    /// </summary>
    public void OpenDrawer(bool WithEventListener)
    {
        var Kicked = WriteBuffer([0x1B, 0x70, 0, 25, 250]);
        if (WithEventListener)
            Kicked.ContinueWith(_ => WatchDrawer());
    }
}
