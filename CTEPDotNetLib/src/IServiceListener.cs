/*
 * Callback contract for the service lifecycle (start, stop and error) and for terminal connect and
 * disconnect, which both pass the Terminal.
 */
namespace CTEPDotNetLib
{
    public interface IServiceListener
    {
        void OnServiceStart();

        void OnServiceStop();

        void OnServiceError();

        void OnTerminalConnect(Terminal terminal);

        void OnTerminalDisconnect(Terminal terminal);
    }
}
