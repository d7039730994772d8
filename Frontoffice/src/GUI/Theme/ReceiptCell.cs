/*
 * A TextBlock that also carries a ReceiptLineType, so each receipt cell can be told apart by line
 * type.
 */
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Threading;
using Avalonia.VisualTree;
using CheckoutCore;

namespace Frontoffice.GUI.Theme;

public class ReceiptCell : TextBlock
{
    /// <summary>
    /// Defaults to Rule, so a cell whose Type is never set counts as a Rule cell.
    /// </summary>
    public static readonly StyledProperty<ReceiptLineType> TypeProperty =
        AvaloniaProperty.Register<ReceiptCell, ReceiptLineType>(nameof(Type), ReceiptLineType.Rule);

    public ReceiptLineType Type
    {
        get => GetValue(TypeProperty);
        set => SetValue(TypeProperty, value);
    }
}
