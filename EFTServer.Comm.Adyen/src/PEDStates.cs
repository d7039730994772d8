namespace EFTServer.Comm.Adyen
{
    /// <summary>
    /// Terminal states by the names the library reports; None when a name is not known, Reserved
    /// when none is given.
    /// </summary>
    public enum PEDStates
    {
        None,
        Ready,
        Busy,
        Reserved
    }
}
