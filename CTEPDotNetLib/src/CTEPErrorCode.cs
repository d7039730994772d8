/*
 * Broad error categories: None is 0 and the rest count up implicitly, so Timeout is 4.
 */
namespace CTEPDotNetLib
{
    public enum CTEPErrorCode
    {
        None = 0,
        Rejected,
        Technical_Issue,
        No_WIFI,
        Timeout,
    }
}
