/*
 * Declares the internal ServiceStatusEnum and the public TransacStatus, whose values
 * WWWCF.GetTransacStatus maps to fixed numeric status codes.
 */
using System.ServiceModel;

namespace WWService
{
    internal enum ServiceStatusEnum
    {
        Initialize,
        Listen,
        Connected,
        OnError,
        Stopped,
        Disconnected
    }

    public enum TransacStatus
    {
        Waiting,
        OnTerminal,
        Ok,
        Error,
        OkMsg,
        Cancelled,
        Initialize,
        TerminalDisconnected,
        TerminalReconnected
    }
}
