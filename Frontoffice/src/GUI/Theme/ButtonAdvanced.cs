/*
 * Builds a uniform grid of ThemeButton children and gives each one its button configuration by
 * cell position. Changing HorizontalButtons or VerticalButtons rebuilds every child in row-major
 * order, so configurations must be attached after both counts are set. AttachButtonProperties maps
 * an X and Y to that same child index. Static helpers search a window's visual tree to reset every
 * grid except numpads, or to fetch one grid by its Element name.
 */
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Styling;
using CheckoutCore;
using NP.Utilities;
using System;
using System.Linq;
using System.Timers;
using Avalonia.Reactive;
using Avalonia.LogicalTree;
using Avalonia.Layout;
using Avalonia.Threading;
using Avalonia.VisualTree;

namespace Frontoffice.GUI.Theme;

public class ThemeButtonGrid : Grid
{

    public static readonly StyledProperty<int> LayerProperty =
        AvaloniaProperty.Register<ThemeButtonGrid, int>(nameof(Layer));

    public int Layer
    {
        get => GetValue(LayerProperty);
        set => SetValue(LayerProperty, value);
    }

    /// <summary>
    /// FindGrid matches this exactly; with the empty-string default, such a grid is found only when
    /// an empty string is searched for.
    /// </summary>
    public static readonly StyledProperty<string> ElementProperty =
        AvaloniaProperty.Register<ThemeButtonGrid, string>(nameof(Element), string.Empty);

    public string Element
    {
        get => GetValue(ElementProperty);
        set => SetValue(ElementProperty, value);
    }

    public static readonly StyledProperty<int> HorizontalButtonsProperty =
        AvaloniaProperty.Register<ThemeButtonGrid, int>(nameof(HorizontalButtons));

    public int HorizontalButtons
    {
        get => GetValue(HorizontalButtonsProperty);
        set => SetValue(HorizontalButtonsProperty, value);
    }

    public static readonly StyledProperty<int> VerticalButtonsProperty =
        AvaloniaProperty.Register<ThemeButtonGrid, int>(nameof(VerticalButtons));

    public int VerticalButtons
    {
        get => GetValue(VerticalButtonsProperty);
        set => SetValue(VerticalButtonsProperty, value);
    }

    /// <summary>
    /// Returning Grid makes styles written for Grid apply to this subclass too.
    /// </summary>
    protected override Type StyleKeyOverride => typeof(Grid);

    static ThemeButtonGrid()
    {
        // Class handlers, registered once: a size change regenerates the grid it happened on.
        HorizontalButtonsProperty.Changed.AddClassHandler<ThemeButtonGrid>((Grid, Args) => Grid.GenerateGrid());
        // Each change rebuilds on its own, so setting both counts rebuilds twice; ThemeNumpad's
        // first rebuild has four columns and zero rows and creates no buttons.
        VerticalButtonsProperty.Changed.AddClassHandler<ThemeButtonGrid>((Grid, Args) => Grid.GenerateGrid());
    }

    private void GenerateGrid()
    {
        // Each axis gets one star entry per button, so three columns give "*,*,*" and every cell
        // gets an equal share of the space.
        var Columns = new string[HorizontalButtons];
        Array.Fill(Columns, "*");
        ColumnDefinitions = Avalonia.Controls.ColumnDefinitions.Parse(string.Join(',', Columns));

        var Rows = new string[VerticalButtons];
        Array.Fill(Rows, "*");
        RowDefinitions = Avalonia.Controls.RowDefinitions.Parse(string.Join(',', Rows));

        // Clearing drops the old buttons along with anything attached to them, so every resize
        // leaves fresh, unconfigured buttons.
        Children.Clear();

        // Rows in the outer loop give row-major order: the child at index Y times
        // HorizontalButtons plus X sits in cell (X, Y), which AttachButtonProperties relies on.
        for (var Y = 0; Y < VerticalButtons; Y++)
        {
            for (var X = 0; X < HorizontalButtons; X++)
            {
                var ControlElement = new ThemeButton
                {
                    Classes = { "Color1" }
                };

                SetColumn(ControlElement, X);
                SetRow(ControlElement, Y);

                Children.Add(ControlElement);
            }
        }
    }

    public void Reset()
    {
        // The cast requires every child to be a ThemeButton, which holds for grids filled only by
        // GenerateGrid.
        foreach (var Child in Children)
        {
            ((ThemeButton)Child).Reset();
        }
    }

    public ThemeButton AttachButtonProperties(int X, int Y, POSConfigurationsButtonsDAO Properties)
    {
        // With four columns, X = 3 and Y = 2 give index 2 * 4 + 3 = 11, the twelfth button.
        var ButtonIndex = Y * HorizontalButtons + X;

        // An index past the last child returns null instead of throwing, as with any call on a
        // grid that has no buttons.
        if (ButtonIndex >= Children.Count)
        {
            return null;
        }

        var Button = Children[ButtonIndex] as ThemeButton;
        Button.AttachButtonProperties(Properties);

        return Button;
    }

    public static void ResetAll(Window Window)
    {
        // Numpads are filtered out, so their constructor-made buttons are left alone; ToArray
        // fixes the list before any grid is reset.
        foreach (var ButtonGrid in (Window.Content as Visual).GetVisualDescendants().OfType<ThemeButtonGrid>().Where(ButtonGrid => ButtonGrid as ThemeNumpad == null).ToArray())
        {
            ButtonGrid.Reset();
        }
    }

    public static ThemeButtonGrid FindGrid(Window Window, string Element)
    {
        var ButtonGrids = (Window.Content as Visual).GetVisualDescendants().OfType<ThemeButtonGrid>().Where(ButtonGrid => ButtonGrid.Element == Element).ToArray();

        if (ButtonGrids.Length == 0)
        {
            // With no match, a new, detached grid with no buttons is returned, so callers never
            // get null, but AttachButtonProperties on it returns null.
            return new ThemeButtonGrid();
        }

        return ButtonGrids.First();
    }
}

public class ThemeNumpad : ThemeButtonGrid
{
    protected override Type StyleKeyOverride => typeof(Grid);

    public ThemeNumpad()
    {
        // Every attach call below needs both counts set first, because the sixteen buttons exist
        // only after VerticalButtons is also set.
        HorizontalButtons = 4;
        VerticalButtons = 4;

        AttachButtonProperties(0, 0, GenerateNumpadNumberButton("7"));
        AttachButtonProperties(1, 0, GenerateNumpadNumberButton("8"));
        AttachButtonProperties(2, 0, GenerateNumpadNumberButton("9"));

        AttachButtonProperties(0, 1, GenerateNumpadNumberButton("4"));
        AttachButtonProperties(1, 1, GenerateNumpadNumberButton("5"));
        AttachButtonProperties(2, 1, GenerateNumpadNumberButton("6"));

        AttachButtonProperties(0, 2, GenerateNumpadNumberButton("1"));
        AttachButtonProperties(1, 2, GenerateNumpadNumberButton("2"));
        AttachButtonProperties(2, 2, GenerateNumpadNumberButton("3"));

        AttachButtonProperties(0, 3, GenerateNumpadNumberButton("0"));
        AttachButtonProperties(1, 3, GenerateNumpadNumberButton("00"));

        AttachButtonProperties(3, 0, GenerateBackspaceButton());
        AttachButtonProperties(3, 1, GenerateClearButton()); 

        AttachButtonProperties(2, 3, GenerateTimesButton());
        // The confirm button at column 3, row 2 spans rows 2 and 3, so the button in the covered
        // cell (3, 3) is hidden below.
        SetRowSpan(AttachButtonProperties(3, 2, GenerateConfirmButton()), 2);

        AttachButtonProperties(3, 3, new POSConfigurationsButtonsDAO()).IsVisible = false;
    }

    private POSConfigurationsButtonsDAO GenerateNumpadNumberButton(string Number)
    {
        // Digit keys use ADDTEXT, with the same string as text and display text, and display color
        // 0; the action keys below use color 1.
        return new POSConfigurationsButtonsDAO
        {
            button_action = "ADDTEXT",
            button_text = Number,
            button_displayText = Number,
            button_displayColor = 0
        };
    }

    private POSConfigurationsButtonsDAO GenerateBackspaceButton()
    {
        return new POSConfigurationsButtonsDAO
        {
            button_action = "BACKSPACE",
            button_displayIcon = "Backspace",
            button_displayColor = 1
        };
    }

    private POSConfigurationsButtonsDAO GenerateClearButton()
    {
        return new POSConfigurationsButtonsDAO
        {
            button_action = "CLEAR",
            button_displayIcon = "Autorenew",
            button_displayColor = 1
        };
    }

    private POSConfigurationsButtonsDAO GenerateConfirmButton()
    {
        return new POSConfigurationsButtonsDAO
        {
            button_action = "CONFIRM",
            button_displayIcon = "KeyboardReturn",
            button_displayColor = 1
        };
    }

    private POSConfigurationsButtonsDAO GenerateTimesButton()
    {
        return new POSConfigurationsButtonsDAO()
        {
            button_action = "TIMES",
            button_displayText = "X",
            button_displayColor = 1
        };
    }
}
