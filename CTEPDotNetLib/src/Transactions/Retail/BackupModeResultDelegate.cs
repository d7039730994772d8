/*
 * Callback signature that receives the BackupModeResult of a backup mode change.
 */
namespace CTEPDotNetLib.Transactions.Retail
{
    public delegate void BackupModeResultDelegate(BackupModeResult result);
}
