/*
 * Names the stages a database sync can report through SyncStateCallback.
 */
namespace Platform;
public enum DatabaseSyncProgress
{
    Download,
    CreateTable,
    InsertData,
    Complete
}
