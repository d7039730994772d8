/*
 * Callback signature that receives a BackupModeStatusResult when backup mode is queried.
 */
namespace CTEPDotNetLib.Transactions.Retail
{
    public delegate void BackupModeStatusResultDelegate(BackupModeStatusResult result);
}
