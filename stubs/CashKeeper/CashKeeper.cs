// Stands in for the third-party cash recycler integration the till names (its driver, its
// connection and its manager window); that code is not available. The till reaches it only when
// the platform licenses the "CashKeeper" module (Splash's Driver.AvailabilityCheck), which the
// platform stand-in never does, so these plain types only let the till compile and run.
using AvaloniaTools;

namespace IO_Drivers.EFTTerminals
{
    /// <summary>The cash recycler's driver type, looked up by MainWindow's CASHKEEPER action.</summary>
    public class CashKeeper
    {
    }
}

namespace CashKeeper
{
    /// <summary>An open connection to a cash recycler.</summary>
    public class CKConnection
    {
    }
}

namespace CKeeper.GUI
{
    /// <summary>The recycler's manager window: shows nothing of its own.</summary>
    public class ManageWindow : WindowHelper
    {
        public CashKeeper.CKConnection Connection { get; private set; }

        public ManageWindow Initialize(CashKeeper.CKConnection Connection)
        {
            this.Connection = Connection;
            return this;
        }
    }
}
