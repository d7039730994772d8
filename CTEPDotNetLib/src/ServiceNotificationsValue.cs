/*
 * Holds one IServiceNotificationsListener reference in a struct, stored as passed, null included.
 */
namespace CTEPDotNetLib
{
  internal struct ServiceNotificationsValue
  {
    public IServiceNotificationsListener serviceNotificationsListener;

    public ServiceNotificationsValue(IServiceNotificationsListener s)
      : this()
    {
      this.serviceNotificationsListener = s;
    }
  }
}
