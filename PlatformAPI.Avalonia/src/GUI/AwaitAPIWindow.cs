/*
 * Shows a waiting window while one PlatformAPI request runs on its own thread, then closes the
 * window with the result. The WithRequest overloads fill in empty parameters and a zero timeout,
 * and the other With methods return the same window so settings can be chained before it is shown.
 * Results reach Close through the UI dispatcher; a PlatformException first shows an alert, and
 * both that and cancellation close with the integer -1.
 */
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using AvaloniaTools;
using NP.Utilities;
using Newtonsoft.Json.Linq;
using Platform.GUI.Messages;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Platform.GUI
{
    public class AwaitAPIWindow: WindowHelper
    {
        public string AwaitMessage { get; set; }

        public string ExceptionMessage { get; set; }

        /// <summary>
        /// The request receives this token, so cancelling it ends in a TaskCanceledException that
        /// closes the window with -1.
        /// </summary>
        CancellationTokenSource TokenSource = new();

        public AwaitAPIWindow()
        {
            AvaloniaXamlLoader.Load(this);
        }

        public AwaitAPIWindow WithRequest(string Func)
        {
            return this.WithRequest(Func, 0);
        }

        public AwaitAPIWindow NonCancellable()
        {
            FindElement<Button>("CancelButton").IsVisible = false;

            return this;
        }

        public AwaitAPIWindow WithRequest(string Func, int Timeout)
        {
            return this.WithRequest(Func, new APIParameters(), Timeout);
        }

        public AwaitAPIWindow WithRequest(string Func, APIParameters Parameters)
        {
            return this.WithRequest(Func, Parameters, 0);
        }

        /// <summary>
        /// The request starts as soon as this is called, not when the window is shown.
        /// </summary>
        public AwaitAPIWindow WithRequest(string Func, APIParameters Parameters, int Timeout)
        {
            new Thread(
                async () =>
                {
                    try
                    {
                        JToken Response = await PlatformAPI.Request(Func, Parameters, Timeout, TokenSource.Token);

                        // A response that is exactly the integer -1 leaves the window open, so a
                        // result of -1 comes only from the error and cancel paths.
                        if (Response.Type != JTokenType.Integer || Response.ToObject<int>() != -1)
                        {
                            Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() => Close(Response));
                        }
                    }

                    catch (PlatformException Exception)
                    {
                        Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(
                            async () =>
                            {
                                // When ExceptionMessage is set, it replaces the exception text.
                                // The window closes only after the alert is dismissed.
                                await new Alert().WithMessage(ExceptionMessage != null ? ExceptionMessage : Exception.Message).WithException(Exception).ShowDialog(this);

                                Close(JToken.Parse("-1"));
                            }
                        );
                    }

                    catch (TaskCanceledException Exception)
                    {
                        Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(
                            () =>
                            {
                                Close(JToken.Parse("-1"));
                            }
                        );
                    }
                }
            ).Start();

            return this;
        }

        public AwaitAPIWindow WithExceptionMessage(string Message)
        {
            ExceptionMessage = Message;

            return this;
        }

        public AwaitAPIWindow WithRequestMessage(string Message)
        {
            AwaitMessage = Message;

            return this;
        }

        void CancelRequest(object Sender, RoutedEventArgs Args)
        {
            TokenSource.Cancel();
        }
    }
}
