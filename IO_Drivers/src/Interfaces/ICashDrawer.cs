/*
 * Cash drawer contract: one open call taking an event-listener flag.
 */
namespace IO_Drivers.Interfaces
{
    public interface ICashDrawer
    {
        public void OpenDrawer(bool WithEventListener);
    }
}
