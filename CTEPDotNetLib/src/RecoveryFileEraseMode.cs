/*
 * Chooses whether a recovery file is kept (0) or erased after recovery (1).
 */
namespace CTEPDotNetLib
{
    public enum RecoveryFileEraseMode
    {
        ERASE_NONE = 0,
        ERASE_AFTER_RECOVERY = 1
    }
}
