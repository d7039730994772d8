/*
 * Holds two theme helpers. MultiplyMultiConverter multiplies its bound values. ScrollingTextBlock
 * is a TextBlock that either wraps or slides its text leftwards. It does this with a
 * DispatcherTimer that moves a shared TranslateTransform. Property changes reach it through static
 * class handlers. The timer runs only while the block is in a visual tree and IsAlwaysScrolling is
 * set.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data.Converters;
using Avalonia.Media;
using Avalonia.Threading;
using Avalonia.VisualTree;

namespace Frontoffice.GUI.Theme;

/// <summary>
/// Multiplies the doubles it is given (ButtonScale times an image scale in ThemeButton's
/// templates); a missing value counts as 1.
/// </summary>
public class MultiplyMultiConverter : IMultiValueConverter
{
    public object? Convert(IList<object?> Values, Type TargetType, object? Parameter, CultureInfo Culture)
    {
        // Values that are not doubles are skipped: [1.5, null, 2.0] gives 3.0, and an empty list
        // gives 1.0.
        return Values.Aggregate(1.0, (Product, Value) => Value is double Number ? Product * Number : Product);
    }
}

/// <summary>
/// A button text: wraps within the button, or, with IsAlwaysScrolling, runs on one line from
/// right to left.
/// </summary>
public class ScrollingTextBlock : TextBlock
{
    public static readonly StyledProperty<bool> IsFocusableProperty =
        AvaloniaProperty.Register<ScrollingTextBlock, bool>(nameof(IsFocusable));

    public bool IsFocusable
    {
        get => GetValue(IsFocusableProperty);
        set => SetValue(IsFocusableProperty, value);
    }

    public static readonly StyledProperty<bool> IsAlwaysScrollingProperty =
        AvaloniaProperty.Register<ScrollingTextBlock, bool>(nameof(IsAlwaysScrolling));

    public bool IsAlwaysScrolling
    {
        get => GetValue(IsAlwaysScrollingProperty);
        set => SetValue(IsAlwaysScrollingProperty, value);
    }

    private readonly DispatcherTimer Timer;
    private readonly TranslateTransform Offset = new();

    /// <summary>
    /// Lets TextBlock styles apply to this subclass.
    /// </summary>
    protected override Type StyleKeyOverride => typeof(TextBlock);

    static ScrollingTextBlock()
    {
        // IsFocusable is copied onto the inherited Focusable whenever it changes.
        IsFocusableProperty.Changed.AddClassHandler<ScrollingTextBlock>((Block, Args) => Block.Focusable = Block.IsFocusable);
        IsAlwaysScrollingProperty.Changed.AddClassHandler<ScrollingTextBlock>((Block, Args) => Block.UpdateScrolling());
    }

    public ScrollingTextBlock()
    {
        TextWrapping = TextWrapping.Wrap;
        ClipToBounds = true;
        // Moves 2 px left every 40 ms, which is 50 px a second. With a width of 300 and text 500
        // wide, X falls from 0 to -500, and the next step restarts it at 300 on the right edge.
        Timer = new DispatcherTimer(TimeSpan.FromMilliseconds(40), DispatcherPriority.Background, (Sender, Args) =>
            Offset.X = Offset.X - 2 < -TextLayout.WidthIncludingTrailingWhitespace ? Bounds.Width : Offset.X - 2);
        AttachedToVisualTree += (Sender, Args) => UpdateScrolling();
        // A detached block keeps no timer running; attaching it again restarts the timer through
        // UpdateScrolling.
        DetachedFromVisualTree += (Sender, Args) => Timer.Stop();
    }

    private void UpdateScrolling()
    {
        TextWrapping = IsAlwaysScrolling ? TextWrapping.NoWrap : TextWrapping.Wrap;
        // The same transform object is reattached each time, so X keeps its last value.
        RenderTransform = IsAlwaysScrolling ? Offset : null;
        // Before the block is attached the root is null and the timer waits for the
        // AttachedToVisualTree call.
        if (IsAlwaysScrolling && this.GetVisualRoot() != null)
        {
            Timer.Start();
        }
        else
        {
            Timer.Stop();
        }
    }
}
