using System;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace Platform.GUI.Messages
{
    /// <summary>
    /// Tells of an error; the window closes with its button. NotifyCallAction runs each time an
    /// alert shows (the till beeps its scanners).
    /// </summary>
    public class Alert : MessageWindow<Alert>
    {
        public static Action NotifyCallAction;

        public Alert()
        {
            AvaloniaXamlLoader.Load(this);
            Opened += (Sender, Args) => NotifyCallAction?.Invoke();
        }

        public Alert WithException(Exception Exception)
        {
            TextBlock ExceptionText = FindElement<TextBlock>("ExceptionText");
            ExceptionText.Text = Exception.Message;
            ExceptionText.IsVisible = true;

            return this;
        }
    }
}
