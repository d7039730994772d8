/*
 * Delegate type that takes a sync stage, a table name and an integer percentage.
 */
namespace Platform;

public delegate void SyncStateCallback(DatabaseSyncProgress Progress,string Table, int Percentage);
