/*
 * Declares matching handler signatures for cash drawer opened and closed events.
 */
namespace CheckoutCore.Hardware.Implementations
{
    public delegate void DrawerOpenedEventHandler(object Sender, DrawerEventArgs Args);
    public delegate void DrawerClosedEventHandler(object Sender, DrawerEventArgs Args);
}
