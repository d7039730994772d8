/*
 * Named overlays that start hidden and are found in a window's visual tree by their TemplateName.
 * Static helpers take the first overlay with a given name, then either reset the non-numpad button
 * grids inside it or show it and store the AutoClose choice. Both helpers return quietly when no
 * overlay matches. Heading text and its size, which defaults to 24, are styled properties for the
 * template.
 */
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Threading;
using Avalonia.VisualTree;
using CheckoutCore;
using System.Linq;

namespace Frontoffice.GUI.Theme;

public class ThemeOverlay : ContentControl
{
    public static readonly StyledProperty<string> TemplateNameProperty =
            AvaloniaProperty.Register<ThemeOverlay, string>(nameof(TemplateName));

    public string TemplateName
    {
        get => GetValue(TemplateNameProperty);
        set => SetValue(TemplateNameProperty, value);
    }

    public static readonly StyledProperty<bool> AutoCloseProperty =
        AvaloniaProperty.Register<ThemeOverlay, bool>(nameof(AutoClose));

    public bool AutoClose
    {
        get => GetValue(AutoCloseProperty);
        set => SetValue(AutoCloseProperty, value);
    }

    public static readonly StyledProperty<string> OverlayTextProperty =
        AvaloniaProperty.Register<ThemeOverlay, string>(nameof(OverlayText));

    /// <summary>The heading the template shows above the overlay's content.</summary>
    public string OverlayText
    {
        get => GetValue(OverlayTextProperty);
        set => SetValue(OverlayTextProperty, value);
    }

    public static readonly StyledProperty<double> OverlayTextSizeProperty =
        AvaloniaProperty.Register<ThemeOverlay, double>(nameof(OverlayTextSize), 24);

    public double OverlayTextSize
    {
        get => GetValue(OverlayTextSizeProperty);
        set => SetValue(OverlayTextSizeProperty, value);
    }

    public ThemeOverlay()
    {
        // Hiding is queued on the UI thread, not set directly, so it runs after construction and
        // the overlay starts hidden even if IsVisible was set while it was built.
        Dispatcher.UIThread.InvokeAsync(async () => IsVisible = false);
    }

    private static ThemeOverlay? FindOverlay(Window Window, string Identifier)
    {
        // Window.Content must be a Visual; the first overlay whose TemplateName equals Identifier
        // is returned, and null means none matched.
        return (Window.Content as Visual).GetVisualDescendants().OfType<ThemeOverlay>().Where(Overlay => Overlay.TemplateName == Identifier).FirstOrDefault();
    }

    public static void Reset(Window Window, string Identifier)
    {
        var Overlay = FindOverlay(Window, Identifier);

        if (Overlay == null)
        {
            return;
        }

        // Unlike ThemeButtonGrid.ResetAll, only grids inside this overlay are reset, and numpads
        // are still skipped.
        foreach (var ButtonGrid in (Overlay as Visual).GetVisualDescendants().OfType<ThemeButtonGrid>().Where(ButtonGrid => ButtonGrid as ThemeNumpad == null).ToArray())
        {
            ButtonGrid.Reset();
        }
    }

    public static void OpenOverlay(Window Window, string Identifier, bool AutoClose)
    {
        var Overlay = FindOverlay(Window, Identifier);

        if (Overlay == null)
        {
            return;
        }

        Overlay.IsVisible = true;
        // AutoClose is overwritten on every opening, so each caller sets it again.
        Overlay.AutoClose = AutoClose;
    }
}
