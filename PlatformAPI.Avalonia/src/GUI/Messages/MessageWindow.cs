using Avalonia.Controls;
using Avalonia.Interactivity;
using AvaloniaTools;

namespace Platform.GUI.Messages
{
    /// <summary>
    /// What Alert, Confirm and Message share: a title and a message set fluently, each returning the
    /// window itself so calls chain up to ShowDialog.
    /// </summary>
    public abstract class MessageWindow<T> : WindowHelper where T : MessageWindow<T>
    {
        public T WithTitle(string Title)
        {
            FindElement<TextBlock>("TitleText").Text = Title;

            return (T)this;
        }

        public T WithMessage(string Message)
        {
            FindElement<TextBlock>("MessageText").Text = Message;

            return (T)this;
        }

        protected void CloseWindow(object Sender, RoutedEventArgs Args)
        {
            Close();
        }
    }
}
