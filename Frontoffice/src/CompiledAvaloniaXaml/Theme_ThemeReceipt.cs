/*
 * Builds the receipt panel's look as a list of Style rules. Each rule's selector starts at a
 * ThemeReceipt and walks down to its slot buttons, its Add button, its data grid, or the grid's
 * rows, cells and ReceiptCell items. Constructing ThemeReceiptStyles calls PopulateThemeReceipt,
 * which fills that Styles object in one pass. The last rule points the ThemeReceipt control at its
 * template through a dynamic resource. Colours and font size are not fixed here: most setters
 * bind, through ThemeReceiptBinding, to properties of the nearest enclosing ThemeReceipt, so each
 * panel instance supplies its own values.
 */
#pragma warning disable 1591, 0169, 1574

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Styling;
using Frontoffice.GUI.Theme;
using Material.Icons.Avalonia;
using System;

namespace CompiledAvaloniaXaml
{
    /// <summary>
    /// The receipt panel's styles, included by /GUI/Theme/ThemeReceipt.axaml (which holds the
    /// template they point at).
    /// </summary>
    internal class ThemeReceiptStyles : Styles
    {
        public ThemeReceiptStyles()
        {
            // Fills this instance during construction, so every rule is present as soon as the
            // object exists and it can be merged into a style collection directly.
            Theme_ThemeReceipt.PopulateThemeReceipt(null, this);
        }
    }

    internal partial class Theme_ThemeReceipt
    {
        /// <summary>
        /// Appends the rules in a fixed order. When several Avalonia styles match and set the same
        /// property, the one added later wins, so each state rule (:pointerover, Active, :selected)
        /// is placed after the plain rule it overrides. Calling this twice on the same Styles adds
        /// every rule a second time.
        /// </summary>
        public static void PopulateThemeReceipt(IServiceProvider serviceProvider, Styles rootStyle)
        {
            // Plain look of any button inside a StackPanel with class Slots. It is 40 high with
            // 12/7 padding and a 2 px gap on the right. Only the top corners are rounded by 5, and
            // the bottom border is a transparent 2 px strip.
            rootStyle.Add(new Style(x => x.OfType<ThemeReceipt>().Descendant().OfType<StackPanel>().Class("Slots").Descendant().OfType<Button>())
            {
                Setters =
                {
                    new Setter(Layoutable.HeightProperty, 40d),
                    new Setter(TemplatedControl.PaddingProperty, new Thickness(12d, 7d, 12d, 7d)),
                    new Setter(Layoutable.MarginProperty, new Thickness(0d, 0d, 2d, 0d)),
                    new Setter(TemplatedControl.FontSizeProperty, ThemeReceiptBinding("FontSize")),
                    new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(5d, 5d, 0d, 0d)),
                    new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0d, 0d, 0d, 2d)),
                    new Setter(TemplatedControl.BorderBrushProperty, Brushes.Transparent),
                    new Setter(TemplatedControl.BackgroundProperty, ThemeReceiptBinding("Background")),
                }
            });

            // Slot text defaults to SlotColorInactive. The Active rules further down switch it to
            // SlotColor.
            rootStyle.Add(new Style(x => x.OfType<ThemeReceipt>().Descendant().OfType<StackPanel>().Class("Slots").Descendant().OfType<Button>().Descendant().OfType<TextBlock>())
            {
                Setters =
                {
                    new Setter(TextBlock.ForegroundProperty, ThemeReceiptBinding("SlotColorInactive")),
                }
            });

            // While the pointer is over a slot button, its content presenter takes the panel's own
            // Background. This replaces whatever hover brush the button template would otherwise
            // show.
            rootStyle.Add(new Style(x => x.OfType<ThemeReceipt>().Descendant().OfType<StackPanel>().Class("Slots").Descendant().OfType<Button>().Class(":pointerover").Descendant().OfType<ContentPresenter>())
            {
                Setters =
                {
                    new Setter(ContentPresenter.BackgroundProperty, ThemeReceiptBinding("Background")),
                }
            });

            // Keeps the text of a hovered, non-active slot in the inactive colour, so hovering
            // changes no slot's text colour.
            rootStyle.Add(new Style(x => x.OfType<ThemeReceipt>().Descendant().OfType<StackPanel>().Class("Slots").Descendant().OfType<Button>().Class(":pointerover").Descendant().OfType<ContentPresenter>().Descendant().OfType<TextBlock>())
            {
                Setters =
                {
                    new Setter(TextBlock.ForegroundProperty, ThemeReceiptBinding("SlotColorInactive")),
                }
            });

            // A slot marked Active is bold and drops its bottom border. Because this rule comes
            // after the plain one, its 0 thickness beats the 2 px bottom border set there.
            rootStyle.Add(new Style(x => x.OfType<ThemeReceipt>().Descendant().OfType<StackPanel>().Class("Slots").Descendant().OfType<Button>().Class("Active"))
            {
                Setters =
                {
                    new Setter(TemplatedControl.FontWeightProperty, FontWeight.Bold),
                    new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0d, 0d, 0d, 0d)),
                }
            });

            // Active slot text uses SlotColor, overriding the inactive colour set by the earlier
            // rule.
            rootStyle.Add(new Style(x => x.OfType<ThemeReceipt>().Descendant().OfType<StackPanel>().Class("Slots").Descendant().OfType<Button>().Class("Active").Descendant().OfType<TextBlock>())
            {
                Setters =
                {
                    new Setter(TextBlock.ForegroundProperty, ThemeReceiptBinding("SlotColor")),
                }
            });

            // Hovering an Active slot turns its text back to SlotColorInactive. This rule reaches
            // the text through the content presenter.
            rootStyle.Add(new Style(x => x.OfType<ThemeReceipt>().Descendant().OfType<StackPanel>().Class("Slots").Descendant().OfType<Button>().Class("Active").Class(":pointerover").Descendant().OfType<ContentPresenter>().Descendant().OfType<TextBlock>())
            {
                Setters =
                {
                    new Setter(TextBlock.ForegroundProperty, ThemeReceiptBinding("SlotColorInactive")),
                }
            });

            // Same hover colour for text that is part of the button's own template rather than its
            // content. AccessText derives from TextBlock, so the TextBlock foreground setter
            // applies to it.
            rootStyle.Add(new Style(x => x.OfType<ThemeReceipt>().Descendant().OfType<StackPanel>().Class("Slots").Descendant().OfType<Button>().Class("Active").Class(":pointerover").Template().OfType<AccessText>())
            {
                Setters =
                {
                    new Setter(TextBlock.ForegroundProperty, ThemeReceiptBinding("SlotColorInactive")),
                }
            });

            // The Add button has no background, is bold and is 40x40. Its margin pulls it 15 px to
            // the left, 15 px up and 8 px down, so it overlaps its neighbours.
            rootStyle.Add(new Style(x => x.OfType<ThemeReceipt>().Descendant().OfType<Button>().Class("Add"))
            {
                Setters =
                {
                    new Setter(TemplatedControl.BackgroundProperty, Brushes.Transparent),
                    new Setter(TemplatedControl.FontWeightProperty, FontWeight.Bold),
                    new Setter(Layoutable.WidthProperty, 40d),
                    new Setter(Layoutable.HeightProperty, 40d),
                    new Setter(Layoutable.MarginProperty, new Thickness(-15d, -15d, 0d, -8d)),
                }
            });

            // The icon fills 32 of the button's 40 px and is drawn in SlotColor.
            rootStyle.Add(new Style(x => x.OfType<ThemeReceipt>().Descendant().OfType<Button>().Class("Add").Descendant().OfType<MaterialIcon>())
            {
                Setters =
                {
                    new Setter(TemplatedControl.ForegroundProperty, ThemeReceiptBinding("SlotColor")),
                    new Setter(Layoutable.WidthProperty, 32d),
                    new Setter(Layoutable.HeightProperty, 32d),
                }
            });

            // Stops the Add button's presenter from showing a hover background, so only the icon
            // stays visible.
            rootStyle.Add(new Style(x => x.OfType<ThemeReceipt>().Descendant().OfType<Button>().Class("Add").Class(":pointerover").Template().OfType<ContentPresenter>())
            {
                Setters =
                {
                    new Setter(ContentPresenter.BackgroundProperty, Brushes.Transparent),
                }
            });

            // The grid takes the panel's Background and has no border. Its -1 top margin pulls it
            // up one pixel, so it overlaps whatever sits directly above it.
            rootStyle.Add(new Style(x => x.OfType<ThemeReceipt>().Descendant().OfType<DataGrid>())
            {
                Setters =
                {
                    new Setter(TemplatedControl.BackgroundProperty, ThemeReceiptBinding("Background")),
                    new Setter(Layoutable.MarginProperty, new Thickness(0d, -1d, 0d, 0d)),
                    new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0d, 0d, 0d, 0d)),
                }
            });

            // Column headers have no separators and no fill. They use 10/6 padding and stretch
            // across their column.
            rootStyle.Add(new Style(x => x.OfType<ThemeReceipt>().Descendant().OfType<DataGrid>().Descendant().OfType<DataGridColumnHeader>())
            {
                Setters =
                {
                    new Setter(DataGridColumnHeader.AreSeparatorsVisibleProperty, false),
                    new Setter(TemplatedControl.PaddingProperty, new Thickness(10d, 6d, 10d, 6d)),
                    new Setter(TemplatedControl.BackgroundProperty, Brushes.Transparent),
                    new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Stretch),
                }
            });

            // Header text is bold and ends in an ellipsis when the column is too narrow. Its size
            // and colour come from the panel.
            rootStyle.Add(new Style(x => x.OfType<ThemeReceipt>().Descendant().OfType<DataGrid>().Descendant().OfType<DataGridColumnHeader>().Descendant().OfType<TextBlock>())
            {
                Setters =
                {
                    new Setter(TextBlock.TextTrimmingProperty, TextTrimming.CharacterEllipsis),
                    new Setter(TextBlock.FontWeightProperty, FontWeight.Bold),
                    new Setter(TextBlock.FontSizeProperty, ThemeReceiptBinding("FontSize")),
                    new Setter(TextBlock.ForegroundProperty, ThemeReceiptBinding("Foreground")),
                }
            });

            // Rows are transparent with 5 px rounded corners. ClipToBounds cuts the cells' hover
            // or selection fill to those corners.
            rootStyle.Add(new Style(x => x.OfType<ThemeReceipt>().Descendant().OfType<DataGridRow>())
            {
                Setters =
                {
                    new Setter(TemplatedControl.BackgroundProperty, Brushes.Transparent),
                    new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(5d, 5d, 5d, 5d)),
                    new Setter(Visual.ClipToBoundsProperty, true),
                }
            });

            // Hovering a row paints each of its cells with the panel's Background.
            rootStyle.Add(new Style(x => x.OfType<ThemeReceipt>().Descendant().OfType<DataGridRow>().Class(":pointerover").Descendant().OfType<DataGridCell>())
            {
                Setters =
                {
                    new Setter(TemplatedControl.BackgroundProperty, ThemeReceiptBinding("Background")),
                }
            });

            // Cells get 10/5 padding, one pixel less vertically than the headers' 10/6.
            rootStyle.Add(new Style(x => x.OfType<ThemeReceipt>().Descendant().OfType<DataGrid>().Descendant().OfType<DataGridCell>())
            {
                Setters =
                {
                    new Setter(TemplatedControl.PaddingProperty, new Thickness(10d, 5d, 10d, 5d)),
                }
            });

            // Cell text follows the same trimming, size and colour as the header text, but without
            // bold.
            rootStyle.Add(new Style(x => x.OfType<ThemeReceipt>().Descendant().OfType<DataGrid>().Descendant().OfType<DataGridCell>().Descendant().OfType<TextBlock>())
            {
                Setters =
                {
                    new Setter(TextBlock.TextTrimmingProperty, TextTrimming.CharacterEllipsis),
                    new Setter(TextBlock.FontSizeProperty, ThemeReceiptBinding("FontSize")),
                    new Setter(TextBlock.ForegroundProperty, ThemeReceiptBinding("Foreground")),
                }
            });

            // Cells of a selected row use HighlightBackground. This rule comes after the hover
            // rule, so a row that is both selected and hovered shows the highlight, not the hover
            // fill.
            rootStyle.Add(new Style(x => x.OfType<ThemeReceipt>().Descendant().OfType<DataGridRow>().Class(":selected").Descendant().OfType<DataGridCell>())
            {
                Setters =
                {
                    new Setter(TemplatedControl.BackgroundProperty, ThemeReceiptBinding("HighlightBackground")),
                }
            });

            // Receipt cells in a selected row switch their text to HighlightForeground, so the
            // text stays readable on the highlight fill.
            rootStyle.Add(new Style(x => x.OfType<ThemeReceipt>().Descendant().OfType<DataGridRow>().Class(":selected").Descendant().OfType<DataGridCell>().Descendant().OfType<ReceiptCell>())
            {
                Setters =
                {
                    new Setter(TextBlock.ForegroundProperty, ThemeReceiptBinding("HighlightForeground")),
                }
            });

            // Every ReceiptCell in the panel trims overflowing text with an ellipsis, whether or
            // not its row is selected.
            rootStyle.Add(new Style(x => x.OfType<ThemeReceipt>().Descendant().OfType<ReceiptCell>())
            {
                Setters =
                {
                    new Setter(TextBlock.TextTrimmingProperty, TextTrimming.CharacterEllipsis),
                }
            });

            // Supplies the panel's control template: the resource ThemeReceiptTemplate of
            // /GUI/Theme/ThemeReceipt.axaml, built for each templated instance.
            rootStyle.Add(new Style(x => x.OfType<ThemeReceipt>())
            {
                Setters =
                {
                    new Setter(TemplatedControl.TemplateProperty, new DynamicResourceExtension("ThemeReceiptTemplate")),
                }
            });
        }

        /// <summary>
        /// Returns a new Binding on each call, so no two setters share one instance. The source is
        /// the nearest ThemeReceipt above the styled element, not its DataContext, so each path
        /// must name a property of ThemeReceipt.
        /// </summary>
        private static Binding ThemeReceiptBinding(string path)
        {
            return new Binding(path)
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                {
                    AncestorType = typeof(ThemeReceipt)
                }
            };
        }
    }
}
