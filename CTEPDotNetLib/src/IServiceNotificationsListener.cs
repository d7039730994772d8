/*
 * Callback contract through which a listener receives TerminalEvent notifications.
 */
namespace CTEPDotNetLib
{
    public interface IServiceNotificationsListener
    {
        void OnTerminalEvent(TerminalEvent terminalEvent);
    }
}
