using AvaloniaTools;
using Platform.GUI;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Platform
{
    public class DatabaseSynchronisation: DatabaseSync
    {
        static bool Syncing;

        public static event SyncStateCallback SyncStateChanged;

        /// <summary>
        /// Polls every 100 ms on a pool thread until the running sync clears the flag. The flag is
        /// tested and set in one step, so only one waiting caller passes.
        /// </summary>
        static async Task AwaitSyncComplete()
        {
            if (!Interlocked.Exchange(ref Syncing, true))
            {
                return;
            }

            await Task.Run(
                () =>
                {
                    while (Interlocked.Exchange(ref Syncing, true))
                    {
                        Thread.Sleep(100);
                    }
                }
            );
        }

        public static async Task SyncDatabase(bool Force)
        {
            await AwaitSyncComplete();

            try
            {
                // The callback sleeps 10 ms on each progress report, which slows the sync but
                // gives event handlers room to keep up.
                await DatabaseSync.Sync(
                    Force,
                    (DatabaseSyncProgress Progress, string Table, int Percentage) =>
                    {
                        SyncStateChanged?.Invoke(Progress, Table, Percentage);

                        Thread.Sleep(10);
                    }
                );

                Syncing = false;
            }

            catch (Exception Exception)
            {
                Syncing = false;

                // Rethrowing the caught variable resets its stack trace to this line.
                throw Exception;
            }
        }

        public async static Task SyncDatabaseWithWindow(bool Force, WindowHelper Window)
        {
            await WindowHelper.CreateWindow<DatabaseSyncWindow>().Sync(Force).ShowDialog(Window);
        }

        /// <summary>
        /// Syncs every five minutes on a background thread, which ends with the program.
        /// </summary>
        public static void AutoSync()
        {
            new Thread(
                () =>
                {
                    while (true)
                    {
                        // The task is not awaited, so each loop sleeps five minutes (300000 ms)
                        // from start, not from finish, and a failed sync goes unobserved.
                        SyncDatabase(false);

                        Thread.Sleep(300000);
                    }
                }
            ) { IsBackground = true }.Start();
        }
    }
}
