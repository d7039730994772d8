/*
 * A ContentControl that draws its keyboard from two template parts and rebuilds every key button
 * whenever the letter case changes. OnApplyTemplate finds the parts, builds the keys and hides
 * them, and Show later reveals them. Every key click bubbles to one handler registered in the
 * constructor. That handler either flips the Shift state, which BuildKeys reads, or raises
 * TouchKeyPress with the key's kind and text. Nothing appears before the template is applied,
 * because Show and BuildKeys return early while Keyboard or Keys is still null.
 */
using System;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Layout;

namespace AvaloniaTools;

/// <summary>
/// Wraps a window's content and shows a touch keyboard under it while an OnScreenKeyBoardTextBox
/// inside it has the focus; only when enabled through Enable(true).
/// </summary>
public class OnScreenKeyBoard : ContentControl
{
    /// <summary>
    /// Static, so one Enable call switches every instance; it stays false until Enable(true) is
    /// called.
    /// </summary>
    private static bool Enabled;

    /// <summary>
    /// Each string is a row and each character is one key. BuildKeys puts a Shift key in front of
    /// row 3, a backspace after row 0 and a return after row 2, and turns the space into a wide
    /// bar.
    /// </summary>
    private static readonly string[] Rows = { "1234567890", "qwertyuiop", "asdfghjkl", "zxcvbnm,.-", "@ " };

    private Control? Keyboard;
    private StackPanel? Keys;
    /// <summary>
    /// BuildKeys reads this to pick the case, so a change shows only after the keys are rebuilt.
    /// </summary>
    private bool Shift;

    public event EventHandler<TouchKeyEventArgs>? TouchKeyPress;

    public static void Enable(bool Enable)
    {
        Enabled = Enable;
    }

    public OnScreenKeyBoard()
    {
        // One handler catches clicks bubbling up from every key button, so the buttons made in
        // CreateKey need no handler of their own.
        AddHandler(Button.ClickEvent, OnKeyClick);
    }

    protected override void OnApplyTemplate(TemplateAppliedEventArgs Args)
    {
        base.OnApplyTemplate(Args);
        // Either part may be missing from the template; Show and BuildKeys then do nothing.
        Keyboard = Args.NameScope.Find<Control>("PART_Keyboard");
        Keys = Args.NameScope.Find<StackPanel>("PART_Keys");
        // Built in lower case, because Shift starts false; the keys stay hidden until Show is
        // called.
        BuildKeys();
        Hide();
    }

    /// <summary>
    /// Shows the keyboard for the text box; letters start in upper case when the box asks for it.
    /// </summary>
    public void Show(OnScreenKeyBoardTextBox TextBox)
    {
        if (!Enabled || Keyboard == null)
        {
            return;
        }

        // A null TextBox makes the comparison false, which gives lower case.
        Shift = TextBox?.TextTransform == OnScreenKeyBoardTextBoxTextTransform.Uppercase;
        // The case may have changed, and labels are fixed when buttons are made, so all keys are
        // recreated.
        BuildKeys();
        Keyboard.IsVisible = true;
    }

    public void Hide()
    {
        if (Keyboard != null)
        {
            Keyboard.IsVisible = false;
        }
    }

    private void BuildKeys()
    {
        if (Keys == null)
        {
            return;
        }

        // Every call replaces the whole key set rather than relabelling the buttons.
        Keys.Children.Clear();
        for (int Row = 0; Row < Rows.Length; Row++)
        {
            StackPanel Line = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center };
            if (Row == 3)
            {
                Line.Children.Add(CreateKey("⇧", "Shift"));
            }

            foreach (char Key in Rows[Row])
            {
                // With Shift set, 'q' becomes "Q"; digits and the characters ",.-@" come out
                // unchanged.
                string Text = Shift ? char.ToUpper(Key).ToString() : Key.ToString();
                // The space key shows "␣" but its Tag keeps " ", so the event text is a real
                // space.
                Button Button = CreateKey(Key == ' ' ? "␣" : Text, OnScreenKeyType.Text.ToString());
                Button.Tag = Text;
                if (Key == ' ')
                {
                    Button.Width = 400;
                }
                Line.Children.Add(Button);
            }

            if (Row == 0)
            {
                Line.Children.Add(CreateKey("⌫", OnScreenKeyType.Backspace.ToString()));
            }
            else if (Row == 2)
            {
                Line.Children.Add(CreateKey("⏎", OnScreenKeyType.Return.ToString()));
            }
            Keys.Children.Add(Line);
        }
    }

    private static Button CreateKey(string Label, string Kind)
    {
        // Keys take no focus, so the text box keeps it while typing.
        Button Key = new Button { Content = Label, Focusable = false, Classes = { "OnScreenKey", Kind } };
        // The Shift, Backspace and Return keys get an extra class, so styles can single them out.
        if (Kind != OnScreenKeyType.Text.ToString())
        {
            Key.Classes.Add("OnScreenKeyFunction");
        }
        return Key;
    }

    private void OnKeyClick(object? Sender, RoutedEventArgs Args)
    {
        // Clicks from buttons in the wrapped content have no OnScreenKey class and pass on
        // unhandled.
        if (Args.Source is not Button Key || !Key.Classes.Contains("OnScreenKey"))
        {
            return;
        }

        // Stops key clicks from bubbling any further up the tree.
        Args.Handled = true;
        if (Key.Classes.Contains("Shift"))
        {
            Shift = !Shift;
            BuildKeys();
            return;
        }

        // Classes[1] holds the kind CreateKey added after "OnScreenKey". The Shift key's class
        // there is "Shift", which is why the branch above returns before the parse.
        OnScreenKeyType Type = Enum.Parse<OnScreenKeyType>(Key.Classes[1]);
        // Backspace and Return keys have no Tag, so they send an empty Text.
        TouchKeyPress?.Invoke(this, new TouchKeyEventArgs { Type = Type, Text = Key.Tag as string ?? "" });
    }
}

public class TouchKeyEventArgs : EventArgs
{
    public OnScreenKeyType Type { get; set; }
    public string Text { get; set; } = "";
}

public enum OnScreenKeyType
{
    Text,
    Backspace,
    Return
}
