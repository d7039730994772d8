using Avalonia.Controls;
using Avalonia.Threading;
using AvaloniaTools;
using System;
using System.Threading;

namespace Frontoffice.GUI
{
    /// <summary>
    /// Shows how long the drawer has been open
    /// </summary>
    public partial class OpenDrawerWindow : WindowHelper
    {
        /// <summary>
        /// Cancelled when the window closes; it ends the timer thread.
        /// </summary>
        CancellationTokenSource CancelTimerToken = new CancellationTokenSource();

        /// <summary>
        /// Create a window
        /// </summary>
        public OpenDrawerWindow()
        {
            InitializeComponent();
            Closed += (Sender, Args) => CancelTimerToken.Cancel();

            // A background thread counts seconds so the UI thread is never blocked by the one
            // second sleep.
            new Thread(() =>
            {
                int Seconds = 0;

                // The loop runs until the window closes.
                while (!CancelTimerToken.IsCancellationRequested)
                {
                    // Set the timer in the main thread
                    Dispatcher.UIThread.InvokeAsync(() =>
                    {
                        // Controls may only be changed on the UI thread, so the text is posted
                        // there; mm:ss shows 75 seconds as 01:15.
                        FindElement<TextBlock>("Timer").Text = TimeSpan.FromSeconds(Seconds).ToString(@"mm\:ss");
                    });

                    Seconds++;
                    Thread.Sleep(1000);
                }
            }).Start();
        }
    }
}
