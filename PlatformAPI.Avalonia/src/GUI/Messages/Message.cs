using Avalonia.Markup.Xaml;

namespace Platform.GUI.Messages
{
    /// <summary>
    /// Tells the user something; the window closes with its button.
    /// </summary>
    public class Message : MessageWindow<Message>
    {
        public Message()
        {
            AvaloniaXamlLoader.Load(this);
        }
    }
}
