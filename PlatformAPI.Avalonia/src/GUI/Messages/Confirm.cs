using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;

namespace Platform.GUI.Messages
{
    /// <summary>
    /// Asks a question: ShowDialog&lt;bool&gt; gives true for the first button and false for the
    /// second (or when the window is closed otherwise).
    /// </summary>
    public class Confirm : MessageWindow<Confirm>
    {
        public Confirm()
        {
            AvaloniaXamlLoader.Load(this);
        }

        public Confirm WithButtonTexts(string Yes, string No)
        {
            FindElement<TextBlock>("YesText").Text = Yes;
            FindElement<TextBlock>("NoText").Text = No;

            return this;
        }

        void ConfirmYes(object Sender, RoutedEventArgs Args)
        {
            Close(true);
        }

        void ConfirmNo(object Sender, RoutedEventArgs Args)
        {
            Close(false);
        }
    }
}
