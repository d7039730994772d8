/*
 * A TextBox that edits its text from an on-screen keyboard among its logical ancestors: focus
 * shows the keyboard and subscribes to its key presses, and losing focus hides it and
 * unsubscribes. Each press rewrites Text and CaretIndex directly, then raises a KeyUp routed event
 * for listeners.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Styling;

namespace AvaloniaTools;

public class OnScreenKeyBoardTextBox : TextBox
{
    /// <summary>
    /// Returning TextBox makes the control use the styles and theme written for TextBox.
    /// </summary>
    protected override Type StyleKeyOverride => typeof(TextBox);

    public static readonly StyledProperty<OnScreenKeyBoardTextBoxTextTransform> TextTransformProperty =
        AvaloniaProperty.Register<OnScreenKeyBoardTextBox, OnScreenKeyBoardTextBoxTextTransform>(nameof(TextTransform), OnScreenKeyBoardTextBoxTextTransform.Uppercase);

    public OnScreenKeyBoardTextBoxTextTransform TextTransform
    {
        get => GetValue(TextTransformProperty);
        set => SetValue(TextTransformProperty, value);
    }
    
    private OnScreenKeyBoard OnScreenKeyBoard;

    /// <summary>
    /// Walks up logical parents to the first element whose exact type is OnScreenKeyBoard, so
    /// subclasses do not match, and caches it; if none is found the field stays null and later
    /// calls search again.
    /// </summary>
    private OnScreenKeyBoard GetOnScreenKeyBoard()
    {
        if (this.OnScreenKeyBoard == null)
        {
            StyledElement Parent = this.Parent;
            while (Parent != null && Parent.GetType() != typeof(OnScreenKeyBoard))
            {
                Parent = Parent.Parent;
            }

            this.OnScreenKeyBoard = (OnScreenKeyBoard) Parent;
        }

        return this.OnScreenKeyBoard;
    }

    public OnScreenKeyBoardTextBox()
    {
        Text = "";
        
        GotFocus += OnGotFocus;
        LostFocus += OnLostFocus;
    }

    private void OnGotFocus(object Sender, GotFocusEventArgs Args)
    {
        OnScreenKeyBoard OnScreenKeyBoard = this.GetOnScreenKeyBoard();
        if (OnScreenKeyBoard != null)
        {
            OnScreenKeyBoard.Show(Sender as OnScreenKeyBoardTextBox);
            OnScreenKeyBoard.TouchKeyPress += OnScreenKeyBoardOnKeyPress;
        }
    }
    
    private void OnScreenKeyBoardOnKeyPress(object Sender, TouchKeyEventArgs Args)
    {
        Text = Text == null ? "" : Text;

        if (SelectionStart > SelectionEnd)
        {
            int To = SelectionEnd;
            SelectionEnd = SelectionStart;
            SelectionStart = To;
        }

        // Without a selection both ends sit at the caret.
        if (SelectionStart != SelectionEnd)
        {
            // Return or Backspace deletes a selection: "abcd" selected from 1 to 3 gives Pre "a",
            // Post "d", Text "ad" and caret 1. Backspace stops there, Return goes on to raise
            // Enter, and a Text key inserts at the caret and leaves the selection.
            if (Args.Type == OnScreenKeyType.Return || Args.Type == OnScreenKeyType.Backspace)
            {
                string Pre = SelectionStart > 0 ? Text.Substring(0, SelectionStart) : "";
                string Post = SelectionEnd < Text.Length ? Text.Substring(SelectionEnd) : "";

                Text = Pre + Post;
                SelectionStart = 0;
                SelectionEnd = 0;

                CaretIndex = Pre.Length;

                if (Args.Type == OnScreenKeyType.Backspace)
                {
                    RaiseEvent(new KeyEventArgs(){RoutedEvent = InputElement.KeyUpEvent});
                    return;
                }
            }
        }

        string Start = CaretIndex > 0 ? Text.Substring(0, CaretIndex) : "";
        string End = CaretIndex < Text.Length ? Text.Substring(CaretIndex) : "";

        switch (Args.Type)
        {
            case OnScreenKeyType.Backspace:
                // Removes the character before the caret: "abc" with caret 2 becomes "ac" with
                // caret 1; the caret is moved back only when text remains after it.
                if (CaretIndex > 0)
                {
                    Text = Start.Substring(0, Start.Length - 1) + End;
                    if (End.Length > 0)
                    {
                        CaretIndex--;
                    }
                }
                break;
            case OnScreenKeyType.Text:
                Text = Start + Args.Text + End;
                CaretIndex++;
                break;
            case OnScreenKeyType.Return:
                RaiseEvent(new KeyEventArgs(){RoutedEvent = InputElement.KeyUpEvent, Key = Key.Enter});
                break;
        }

        // Every key but a Backspace that deleted a selection ends here, so Return raises two KeyUp
        // events: Enter, then this keyless one.
        RaiseEvent(new KeyEventArgs(){RoutedEvent = InputElement.KeyUpEvent});
    }

    private void OnLostFocus(object Sender, RoutedEventArgs Args)
    {
        OnScreenKeyBoard OnScreenKeyBoard = this.GetOnScreenKeyBoard();
        if (OnScreenKeyBoard != null)
        {
            OnScreenKeyBoard.Hide();
            OnScreenKeyBoard.TouchKeyPress -= OnScreenKeyBoardOnKeyPress;
        }
    }
}

public enum OnScreenKeyBoardTextBoxTextTransform {
    Lowercase,
    Uppercase,
    /// <summary>
    /// UpperCase shares Uppercase's value, so None continues from it as 2.
    /// </summary>
    UpperCase = Uppercase,
    None,
    CleanText,
    Email
}
