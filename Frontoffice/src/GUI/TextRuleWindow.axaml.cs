using AvaloniaTools;
using System;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Platform.GUI.Messages;
using Avalonia.Input;

namespace Frontoffice.GUI
{
    /// <summary>
    /// Dialog that asks for one non-empty line of text and returns it as the dialog result, or null
    /// when cancelled.
    /// </summary>
    public class TextRuleWindow : WindowHelper
    {
        private TextBox TextRule;

        /// <summary>
        /// On default the window will be invoked as textrule dialog. By setting DescriptionMode to true the window will act as description dialog.
        /// </summary>
        private bool DescriptionMode
        {
            get;
            set;
        }
        
        public TextRuleWindow()
        {
            AvaloniaXamlLoader.Load(this);
            TextRule = FindElement<TextBox>("TextRule");
        }

        /// <summary>
        /// By invoking this method this dialog will be invoked by the description dialog settings
        /// </summary>
        public TextRuleWindow AsDescription()
        {
            DescriptionMode = true;
            return this;
        }

        public void ContinueTextRule(object Sender , RoutedEventArgs Args)
        {
            // Empty or null input is refused with an alert and the dialog stays open, so a caller
            // never receives an empty string from this path.
            if (TextRule.Text == null || TextRule.Text.Length == 0)
            {
                // The alert text differs by mode so the same window can serve both text rule and
                // description prompts.
                WindowHelper.CreateWindow<Alert>().WithMessage(this.FindResource(DescriptionMode ? "TextRule_DescriptionException" : "TextRule_Exception")!.ToString()).ShowDialog(this);
            }
            else
            {
                Close(TextRule.Text);
            }
        }

        public void CancelTextRule(object Sender, RoutedEventArgs Args)
        {
            // Null is the cancel signal; callers must tell it apart from an entered text.
            Close(null);
        }

        public void FocusTextBox(object Sender , EventArgs Args)
        {
            TextRule.Focus();
        }

        private void WindowInitialized(object Sender , EventArgs Args)
        {
            // The on-screen keyboard is set up before focusing, so focus lands on a box the
            // keyboard can serve.
            HandleOnScreenKeyboardInitialization(Sender, Args);
            FocusTextBox(Sender, Args);
        }
    }
}
