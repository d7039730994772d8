namespace EFTServer.Comm.Adyen
{
    using System;

    /// <summary>
    /// Logging level of the library; InitLibrary passes the first letter of the name.
    /// </summary>
    [Flags]
    public enum LoggingFlag
    {
        None = 0,
        Error = 1,
        Warning = 2,
        Info = 4,
        Debug = 8
    }
}
