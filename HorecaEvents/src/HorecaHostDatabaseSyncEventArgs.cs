/*
 * Event data reporting database sync progress for one table.
 */
using Platform;
using System;

public class HorecaHostDatabaseSyncEventArgs : EventArgs
{
    public DatabaseSyncProgress Progress { get; set; }

    public string Table { get; set; }
    /// <summary>
    /// Nothing here limits this to 0–100.
    /// </summary>
    public int Percentage { get; set; }
}
