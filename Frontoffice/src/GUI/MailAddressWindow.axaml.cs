/*
 * Asks for an e-mail address in a window that covers the main window, and closes with the entered
 * text or with null on cancel. An address is valid when System.Net.Mail.MailAddress can parse it.
 */
using System;
using Avalonia.Controls;
using System.Net.Mail;
using AvaloniaTools;
using Platform.GUI.Messages;
using Avalonia.Interactivity;

namespace Frontoffice.GUI
{
    public partial class MailAddressWindow : WindowHelper
    {
        TextBox MailAddress;

        public MailAddressWindow()
        {
            InitializeComponent();

            MailAddress = FindElement<TextBox>("MailAddress");
        }

        public MailAddressWindow InitializeWithMailAddress(string InitialMailaddress)
        {
            MailAddress.Text = InitialMailaddress;
            return this;
        }

        /// <summary>
        /// The MailAddress constructor throws on a malformed address, and any exception counts as
        /// invalid.
        /// </summary>
        private bool ValidateMailAddress()
        {
            try
            {
                var _ = new MailAddress(MailAddress.Text);
                return true;
            }
            catch (Exception _)
            { return false; }
        }

        public void ContinueMailAddress(object Sender, RoutedEventArgs Args)
        {
            // Null or empty text is rejected before parsing, and the alert keeps the window open
            // for another try.
            if (MailAddress.Text == null || MailAddress.Text.Length == 0 || !ValidateMailAddress())
            {
                CreateWindow<Alert>().WithMessage(this.FindResource("MailAddress_Exception")!.ToString()!)
                            .ShowDialog(this);
                return;
            }

            Close(MailAddress.Text);
        }

        public void CancelMailAddress(object Sender, RoutedEventArgs Args)
        {
            Close(null);
        }

        public void FocusTextBox(object Sender, EventArgs Args)
        {
            MailAddress.Focus();
        }

        /// <summary>
        /// Copies size and position from the bottom-most MainWindow so the dialog covers it
        /// exactly, then focuses the text box for typing.
        /// </summary>
        public void WindowInitialized(object Sender, EventArgs Args)
        {
            HandleOnScreenKeyboardInitialization(Sender, Args);

            MainWindow MainWindow = (base.GetBottomMostWindow<MainWindow>() as MainWindow)!;

            Width = MainWindow.Width;
            Height = MainWindow.Height;
            Position = MainWindow.Position;

            FocusTextBox(Sender, Args);
        }
    }
}
