namespace EFTServer.Comm.Adyen
{
    /// <summary>
    /// Init flags passed to the library's GetInitFlags.
    /// </summary>
    public enum InitLibraryFlag
    {
        AllPrintersOn = 1
    }
}
