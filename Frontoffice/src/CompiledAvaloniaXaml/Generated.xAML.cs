/*
 * Builds the application's shared Avalonia style sheet in code. FrontofficeStyles is a Styles
 * collection whose constructor fills itself through CompiledXaml.PopulateStyles. That method
 * composes selectors from Avalonia's Selectors factory, using type, class, pseudo-class,
 * descendant, template, name and property-equality steps. StyleFor turns each selector into a
 * Style, with setters from SetterFor for fixed values or ResourceSetter for values looked up by
 * resource key. Styles are appended in a fixed order, and Avalonia lets the later of two matching
 * styles win for a property, so several entries rely on coming after others.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Styling;
using Frontoffice.GUI.Theme;
using Material.Icons.Avalonia;

namespace CompiledAvaloniaXaml
{
    /// <summary>
    /// The styles of /Style/Styles.axaml (whose source is lost), included by App.axaml in its
    /// place.
    /// </summary>
    internal class FrontofficeStyles : Styles
    {
        /// <summary>
        /// All entries are added here in the constructor, so the instance is complete as soon as it
        /// is created and can be included like any other Styles object.
        /// </summary>
        public FrontofficeStyles()
        {
            // Passes this instance as the target, so every style built below lands in this
            // collection.
            CompiledXaml.PopulateStyles(null, this);
        }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal partial class CompiledXaml
    {
        /// <summary>
        /// Appends to the given collection in source order. Each call builds new Style objects, so
        /// calling it twice on the same collection adds every style twice.
        /// </summary>
        public static void PopulateStyles(IServiceProvider serviceProvider, Styles styles)
        {
            // Splash window
            var splash = Selectors.Class(Selectors.OfType(null, typeof(Window)), "Splash");
            // Descendant makes the next step match a TextBlock nested at any depth inside a Window
            // with the Splash class, not only a direct child.
            var splashText = Selectors.OfType(Selectors.Descendant(splash), typeof(TextBlock));

            // The background stays tied to the ThemeColor resource, so a later change to that
            // resource is picked up without rebuilding the style.
            styles.Add(StyleFor(splash,
                ResourceSetter(TemplatedControl.BackgroundProperty, "ThemeColor")));
            styles.Add(StyleFor(splashText,
                ResourceSetter(TextBlock.ForegroundProperty, "SplashColor"),
                SetterFor(TextBlock.FontSizeProperty, 12d)));
            // This style comes after the general splash text style, so an AppName TextBlock keeps
            // size 12 and its colour from there. It gains bold weight and 5 of bottom padding
            // (Thickness order is left, top, right, bottom).
            styles.Add(StyleFor(ClassOf(splashText, "AppName"),
                SetterFor(TextBlock.FontWeightProperty, FontWeight.Bold),
                SetterFor(TextBlock.PaddingProperty, new Thickness(0d, 0d, 0d, 5d))));

            // Login
            styles.Add(StyleFor(Selectors.Class(Selectors.OfType(null, typeof(Grid)), "LoginDisabled"),
                SetterFor(Visual.OpacityProperty, 0.5d)));

            // Only Border elements with the LoginBullets class are matched. The Grid style above
            // only dims LoginDisabled grids to half opacity.
            var loginBullets = Selectors.Class(Selectors.OfType(null, typeof(Border)), "LoginBullets");
            var loginBulletsText = Selectors.OfType(Selectors.Descendant(loginBullets), typeof(TextBlock));

            styles.Add(StyleFor(loginBullets,
                SetterFor(Decorator.PaddingProperty, new Thickness(12d, 12d, 12d, 12d))));
            styles.Add(StyleFor(loginBulletsText,
                SetterFor(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Center),
                SetterFor(TextBlock.FontSizeProperty, 13d),
                SetterFor(TextBlock.LineHeightProperty, 20d)));
            // This style follows the general bullet text style, so a Header TextBlock gets font
            // size 14 instead of 13. The centring and the line height of 20 still apply to it.
            styles.Add(StyleFor(ClassOf(loginBulletsText, "Header"),
                SetterFor(TextBlock.FontSizeProperty, 14d),
                SetterFor(TextBlock.FontWeightProperty, FontWeight.Bold)));
            // The arithmetic behind the width: the icon style below gives each icon 30 of width
            // plus 15 of margin on either side, 60 in all, so four icons side by side fill exactly
            // 240.
            styles.Add(StyleFor(Selectors.Class(Selectors.OfType(Selectors.Descendant(loginBullets), typeof(StackPanel)), "Passcode4"),
                SetterFor(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Center),
                SetterFor(Layoutable.WidthProperty, 240d),
                SetterFor(Layoutable.MarginProperty, new Thickness(5d, 5d, 0d, 0d))));
            // Matches every MaterialIcon at any depth inside the bullets border. Its foreground
            // follows the LoginBullets resource.
            styles.Add(StyleFor(Selectors.OfType(Selectors.Descendant(loginBullets), typeof(MaterialIcon)),
                SetterFor(Layoutable.WidthProperty, 30d),
                SetterFor(Layoutable.HeightProperty, 30d),
                SetterFor(Layoutable.MarginProperty, new Thickness(15d, 0d, 15d, 0d)),
                ResourceSetter(TemplatedControl.ForegroundProperty, "LoginBullets")));

            // Account list
            var accountList = Selectors.Class(Selectors.OfType(null, typeof(DataGrid)), "AccountList");
            // Selectors.Class here wraps a freshly built OfType step, so the stored accountList
            // selector is not altered and still matches plain AccountList grids in the style
            // below.
            var avatarInitials = Selectors.Class(Selectors.OfType(Selectors.Descendant(accountList), typeof(Border)), "AvatarInitials");
            var avatarImage = Selectors.OfType(Selectors.Descendant(avatarInitials), typeof(Image));
            var accountText = Selectors.Class(Selectors.OfType(Selectors.Descendant(accountList), typeof(StackPanel)), "AccountText");
            var accountTextBlock = Selectors.OfType(Selectors.Descendant(accountText), typeof(TextBlock));

            styles.Add(StyleFor(accountList,
                SetterFor(TemplatedControl.CornerRadiusProperty, new CornerRadius(3d, 3d, 3d, 3d))));
            // The border is a 50 by 50 square whose corner radius of 50 is at least half the side,
            // so the corners meet in a circle. ClipToBounds is set so content drawn inside the
            // border is clipped.
            styles.Add(StyleFor(avatarInitials,
                SetterFor(Layoutable.WidthProperty, 50d),
                SetterFor(Layoutable.HeightProperty, 50d),
                SetterFor(Border.CornerRadiusProperty, new CornerRadius(50d, 50d, 50d, 50d)),
                SetterFor(Visual.ClipToBoundsProperty, true),
                SetterFor(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center),
                ResourceSetter(Border.BackgroundProperty, "AvatarInitialsBackground")));
            // The initials text fills the same 50 square. Padding of 18 above and 18 below leaves
            // a 14-high band in the middle for the 16-size text, and TextAlignment centres it
            // across the width.
            styles.Add(StyleFor(Selectors.OfType(Selectors.Descendant(avatarInitials), typeof(TextBlock)),
                SetterFor(TextBlock.FontSizeProperty, 16d),
                SetterFor(TextBlock.FontWeightProperty, FontWeight.Bold),
                SetterFor(TextBlock.TextTrimmingProperty, TextTrimming.None),
                SetterFor(Layoutable.WidthProperty, 50d),
                SetterFor(Layoutable.HeightProperty, 50d),
                SetterFor(TextBlock.TextAlignmentProperty, TextAlignment.Center),
                SetterFor(TextBlock.PaddingProperty, new Thickness(0d, 18d, 0d, 18d)),
                ResourceSetter(TextBlock.ForegroundProperty, "AvatarInitialsForeground")));
            // Gives an avatar Image the same 50 square as the border around it.
            styles.Add(StyleFor(avatarImage,
                SetterFor(Layoutable.WidthProperty, 50d),
                SetterFor(Layoutable.HeightProperty, 50d)));
            styles.Add(StyleFor(Selectors.OfType(Selectors.Template(avatarImage), typeof(ContentPresenter)),
                SetterFor(ContentPresenter.CornerRadiusProperty, new CornerRadius(50d, 50d, 50d, 50d))));
            styles.Add(StyleFor(accountText,
                SetterFor(Layoutable.MarginProperty, new Thickness(0d, 6d, 0d, 6d))));
            // Margins add up: each text block gets 2 above and below inside a panel that itself
            // has 6 above and below.
            styles.Add(StyleFor(accountTextBlock,
                SetterFor(Layoutable.MarginProperty, new Thickness(0d, 2d, 0d, 2d))));
            // Function lines are dimmed to 65 percent opacity. The 2-unit margin from the style
            // above still applies to them.
            styles.Add(StyleFor(ClassOf(accountTextBlock, "Function"),
                SetterFor(Visual.OpacityProperty, 0.65d)));

            // Relation form
            var relationGrid = Selectors.Class(Selectors.OfType(null, typeof(Grid)), "RelationForm");
            var relationPanel = Selectors.Class(Selectors.OfType(Selectors.Descendant(relationGrid), typeof(StackPanel)), "RelationForm");

            // The negative side margins offset the panels' own margins. With two panels side by
            // side, the gap between them is 5 + 5 = 10, while the outer edge of each is 5 - 5 = 0
            // from the grid's bounds.
            styles.Add(StyleFor(relationGrid,
                SetterFor(Layoutable.MarginProperty, new Thickness(-5d, 0d, -5d, 0d))));
            styles.Add(StyleFor(relationPanel,
                SetterFor(Layoutable.MarginProperty, new Thickness(5d, 0d, 5d, 0d))));
            // Only ComboBoxes inside a RelationForm panel are aligned left. Others keep their
            // usual alignment.
            styles.Add(StyleFor(Selectors.OfType(Selectors.Descendant(relationPanel), typeof(ComboBox)),
                SetterFor(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Left)));

            // LastChecked text is small (11) and explicitly not bold, with 5 above it. This holds
            // wherever it appears, not only in the relation form.
            styles.Add(StyleFor(Selectors.Class(Selectors.OfType(null, typeof(TextBlock)), "LastChecked"),
                SetterFor(Layoutable.MarginProperty, new Thickness(0d, 5d, 0d, 0d)),
                SetterFor(TextBlock.FontWeightProperty, FontWeight.Normal),
                SetterFor(TextBlock.FontSizeProperty, 11d)));

            // Button grid
            var buttonGrid = Selectors.Class(Selectors.OfType(null, typeof(Border)), "ButtonGrid");
            var buttonGridGrid = Selectors.OfType(Selectors.Descendant(buttonGrid), typeof(Grid));
            // Only buttons inside a Grid inside the ButtonGrid border are matched. A Button placed
            // directly in the border gets none of these styles.
            var buttonGridButton = Selectors.OfType(Selectors.Descendant(buttonGridGrid), typeof(Button));

            styles.Add(StyleFor(buttonGrid,
                SetterFor(Border.CornerRadiusProperty, new CornerRadius(5d, 5d, 5d, 5d)),
                SetterFor(Decorator.PaddingProperty, new Thickness(0d, 0d, 0d, 0d)),
                ResourceSetter(Border.BackgroundProperty, "ButtonGridBackground")));
            // The grid's 3 of margin plus each button's 2 puts buttons 5 from the border edge and
            // 4 apart from each other.
            styles.Add(StyleFor(buttonGridGrid,
                SetterFor(Layoutable.MarginProperty, new Thickness(3d, 3d, 3d, 3d)),
                SetterFor(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Top),
                SetterFor(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Left)));
            styles.Add(StyleFor(buttonGridButton,
                SetterFor(Layoutable.MarginProperty, new Thickness(2d, 2d, 2d, 2d)),
                SetterFor(TemplatedControl.BorderThicknessProperty, new Thickness(1d, 1d, 1d, 1d))));
            // The colon marks a pseudo-class, so this matches only while the pointer is over the
            // button. ClassOf leaves buttonGridButton unchanged, so the two child styles below
            // still match buttons in any state.
            styles.Add(StyleFor(ClassOf(buttonGridButton, ":pointerover"),
                SetterFor(Visual.OpacityProperty, 0.85d)));
            styles.Add(StyleFor(Selectors.OfType(Selectors.Descendant(buttonGridButton), typeof(MaterialIcon)),
                ResourceSetter(TemplatedControl.ForegroundProperty, "DefaultForeground")));
            // Button captions wrap and centre, so long labels stay inside the button's width.
            styles.Add(StyleFor(Selectors.OfType(Selectors.Descendant(buttonGridButton), typeof(TextBlock)),
                SetterFor(TextBlock.TextAlignmentProperty, TextAlignment.Center),
                SetterFor(TextBlock.TextWrappingProperty, TextWrapping.Wrap),
                SetterFor(TextBlock.FontSizeProperty, 13d)));

            // Button colour 1
            var color1 = Selectors.Class(Selectors.OfType(null, typeof(Button)), "Color1");

            // Fill and border brush use the same resource, so the 1-unit border from the button
            // grid style blends into the fill.
            styles.Add(StyleFor(color1,
                ResourceSetter(TemplatedControl.BackgroundProperty, "ButtonGridColor1"),
                ResourceSetter(TemplatedControl.BorderBrushProperty, "ButtonGridColor1")));
            // The pointer-over and disabled states set the presenter inside the template to the
            // same ButtonGridColor1, so the button keeps its colour in those states.
            styles.Add(StyleFor(Selectors.OfType(Selectors.Template(ClassOf(color1, ":pointerover")), typeof(ContentPresenter)),
                ResourceSetter(ContentPresenter.BackgroundProperty, "ButtonGridColor1")));
            styles.Add(StyleFor(Selectors.OfType(Selectors.Template(ClassOf(color1, ":disabled")), typeof(ContentPresenter)),
                ResourceSetter(ContentPresenter.BackgroundProperty, "ButtonGridColor1")));
            // While the button is pressed, the presenter takes the shared ButtonGridColorPressed
            // fill, and its border stays ButtonGridColor1.
            styles.Add(StyleFor(Selectors.OfType(Selectors.Template(ClassOf(color1, ":pressed")), typeof(ContentPresenter)),
                ResourceSetter(ContentPresenter.BackgroundProperty, "ButtonGridColorPressed"),
                ResourceSetter(ContentPresenter.BorderBrushProperty, "ButtonGridColor1")));
            // Unlike the template step above, this matches ContentPresenter descendants of a
            // pressed Color1 button.
            styles.Add(StyleFor(Selectors.OfType(Selectors.Descendant(ClassOf(color1, ":pressed")), typeof(ContentPresenter)),
                ResourceSetter(ContentPresenter.BorderBrushProperty, "ButtonGridColor1")));

            // Button colour 2
            var color2 = Selectors.Class(Selectors.OfType(null, typeof(Button)), "Color2");

            // Color2 follows the same pattern with ButtonGridColor2. Its pressed fill uses the
            // same ButtonGridColorPressed resource as Color1.
            styles.Add(StyleFor(color2,
                ResourceSetter(TemplatedControl.BackgroundProperty, "ButtonGridColor2"),
                ResourceSetter(TemplatedControl.BorderBrushProperty, "ButtonGridColor2")));
            styles.Add(StyleFor(Selectors.OfType(Selectors.Descendant(ClassOf(color2, ":pressed")), typeof(ContentPresenter)),
                ResourceSetter(ContentPresenter.BorderBrushProperty, "ButtonGridColor2")));
            styles.Add(StyleFor(Selectors.OfType(Selectors.Template(ClassOf(color2, ":pointerover")), typeof(ContentPresenter)),
                ResourceSetter(ContentPresenter.BackgroundProperty, "ButtonGridColor2")));
            styles.Add(StyleFor(Selectors.OfType(Selectors.Template(ClassOf(color2, ":disabled")), typeof(ContentPresenter)),
                ResourceSetter(ContentPresenter.BackgroundProperty, "ButtonGridColor2")));
            styles.Add(StyleFor(Selectors.OfType(Selectors.Descendant(ClassOf(color2, ":pressed")), typeof(ContentPresenter)),
                ResourceSetter(ContentPresenter.BackgroundProperty, "ButtonGridColorPressed"),
                ResourceSetter(ContentPresenter.BorderBrushProperty, "ButtonGridColor2")));

            // Driver names get the same 65 percent dimming as account Function lines.
            styles.Add(StyleFor(Selectors.Class(Selectors.OfType(null, typeof(TextBlock)), "DriverName"),
                SetterFor(Visual.OpacityProperty, 0.65d)));

            // Online / offline indicators
            var online = Selectors.Class(Selectors.OfType(null, typeof(StackPanel)), "Online");
            var offline = Selectors.Class(Selectors.OfType(null, typeof(StackPanel)), "Offline");

            // Text and icons inside an Online panel take the Success resource, and the styles
            // after this give those in an Offline panel Danger. A panel carrying both classes gets
            // Danger, since those styles come later.
            styles.Add(StyleFor(Selectors.OfType(Selectors.Descendant(online), typeof(TextBlock)),
                ResourceSetter(TextBlock.ForegroundProperty, "Success")));
            styles.Add(StyleFor(Selectors.OfType(Selectors.Descendant(online), typeof(MaterialIcon)),
                ResourceSetter(TemplatedControl.ForegroundProperty, "Success")));
            styles.Add(StyleFor(Selectors.OfType(Selectors.Descendant(offline), typeof(TextBlock)),
                ResourceSetter(TextBlock.ForegroundProperty, "Danger")));
            styles.Add(StyleFor(Selectors.OfType(Selectors.Descendant(offline), typeof(MaterialIcon)),
                ResourceSetter(TemplatedControl.ForegroundProperty, "Danger")));

            // Receipt
            styles.Add(StyleFor(Selectors.OfType(null, typeof(ThemeReceipt)),
                ResourceSetter(ThemeReceipt.SlotColorProperty, "ThemeColor"),
                ResourceSetter(ThemeReceipt.SlotColorInactiveProperty, "ReceiptSlotInactiveForeground"),
                ResourceSetter(TemplatedControl.BackgroundProperty, "ReceiptBackground"),
                ResourceSetter(TemplatedControl.ForegroundProperty, "ReceiptForeground"),
                ResourceSetter(ThemeReceipt.HighlightBackgroundProperty, "ReceiptHighlightBackground"),
                ResourceSetter(ThemeReceipt.HighlightForegroundProperty, "ReceiptHighlightForeground"),
                SetterFor(TemplatedControl.FontSizeProperty, 13d)));

            // Each entry matches a ReceiptCell whose Type equals one line type. Selectors.Or below
            // matches a cell meeting any one of them, so all three types share one foreground.
            var infoLines = new List<Selector>
            {
                ReceiptCellOfType(ReceiptLineType.Deposit),
                ReceiptCellOfType(ReceiptLineType.ExtraDescription),
                ReceiptCellOfType(ReceiptLineType.Serial)
            };
            styles.Add(StyleFor(Selectors.Or(infoLines),
                ResourceSetter(TextBlock.ForegroundProperty, "ReceiptInfoForeground")));

            // Same construction as the info lines: any of the three discount types gets the
            // discount foreground.
            var discountLines = new List<Selector>
            {
                ReceiptCellOfType(ReceiptLineType.Discount),
                ReceiptCellOfType(ReceiptLineType.ManualDiscount),
                ReceiptCellOfType(ReceiptLineType.OrderDiscount)
            };
            styles.Add(StyleFor(Selectors.Or(discountLines),
                ResourceSetter(TextBlock.ForegroundProperty, "ReceiptDiscountForeground")));

            styles.Add(StyleFor(ReceiptCellOfType(ReceiptLineType.Header),
                SetterFor(TextBlock.FontWeightProperty, FontWeight.Bold)));
            // Total cells are bold and size 14, one step above the 13 set on ThemeReceipt.
            styles.Add(StyleFor(ReceiptCellOfType(ReceiptLineType.Total),
                SetterFor(TextBlock.FontWeightProperty, FontWeight.Bold),
                SetterFor(TextBlock.FontSizeProperty, 14d)));

            // Matches a Border with the Receipt class only when it sits inside a Window with the
            // Modal class. Receipts elsewhere keep the default header and cell padding.
            var modalReceipt = Selectors.Class(Selectors.OfType(Selectors.Descendant(Selectors.Class(Selectors.OfType(null, typeof(Window)), "Modal")), typeof(Border)), "Receipt");

            styles.Add(StyleFor(Selectors.OfType(Selectors.Descendant(modalReceipt), typeof(DataGridColumnHeader)),
                SetterFor(TemplatedControl.PaddingProperty, new Thickness(5d, 6d, 5d, 6d))));
            styles.Add(StyleFor(Selectors.OfType(Selectors.Descendant(modalReceipt), typeof(DataGridCell)),
                SetterFor(TemplatedControl.PaddingProperty, new Thickness(5d, 5d, 5d, 5d))));

            // Header and training mode
            var header = Selectors.Class(Selectors.OfType(null, typeof(Grid)), "Header");
            // ClassOf gives a second selector for Grid.Header with TrainingModeActive, and the
            // stored header selector still matches headers without that class.
            var trainingHeader = ClassOf(header, "TrainingModeActive");

            // By default the TrainingMode text is hidden in every header.
            styles.Add(StyleFor(Selectors.Name(Selectors.OfType(Selectors.Descendant(header), typeof(TextBlock)), "TrainingMode"),
                SetterFor(Visual.IsVisibleProperty, false)));
            styles.Add(StyleFor(trainingHeader,
                ResourceSetter(Panel.BackgroundProperty, "TrainingModeColor")));
            // While training mode is active, the header swaps its Location text for the
            // TrainingMode text.
            styles.Add(StyleFor(Selectors.Name(Selectors.OfType(Selectors.Descendant(trainingHeader), typeof(TextBlock)), "Location"),
                SetterFor(Visual.IsVisibleProperty, false)));
            // This must stay after the style that hides TrainingMode. Both match while training
            // mode is active and both set IsVisible, and the later one wins.
            styles.Add(StyleFor(Selectors.Name(Selectors.OfType(Selectors.Descendant(trainingHeader), typeof(TextBlock)), "TrainingMode"),
                SetterFor(Visual.IsVisibleProperty, true)));
        }

        /// <summary>
        /// Matches ReceiptCell elements whose Type property equals lineType. The match is
        /// re-evaluated when Type changes, so a cell restyles if its line type is reassigned.
        /// </summary>
        private static Selector ReceiptCellOfType(ReceiptLineType lineType)
        {
            return Selectors.PropertyEquals(Selectors.OfType(null, typeof(ReceiptCell)), ReceiptCell.TypeProperty, lineType);
        }

        /// <summary>
        /// The selector extended with a class or pseudo-class, leaving the selector itself as it
        /// was: Avalonia's Selectors.Class adds the class to a type/class selector it is given, so
        /// extending a stored selector that way changed every style already built on it (the
        /// hidden TrainingMode text, for one, showed until training mode). A new type step on the
        /// same element (any element: the selector already names the type) takes the class instead.
        /// </summary>
        private static Selector ClassOf(Selector selector, string name)
        {
            // Example: ClassOf(header, "TrainingModeActive") matches a Grid with both the Header
            // and TrainingModeActive classes. The header selector passed in still needs only
            // Header.
            return Selectors.Class(Selectors.Is(selector, typeof(StyledElement)), name);
        }

        /// <summary>
        /// Setters are added in argument order to a new Style. With no setters the style matches
        /// but changes nothing.
        /// </summary>
        private static Style StyleFor(Selector selector, params SetterBase[] setters)
        {
            var style = new Style { Selector = selector };
            foreach (var setter in setters)
            {
                style.Setters.Add(setter);
            }
            return style;
        }

        /// <summary>
        /// The value is applied as given whenever the selector matches, so it must already have the
        /// property's type; this is why sizes here are written as doubles such as 12d.
        /// </summary>
        private static SetterBase SetterFor(AvaloniaProperty property, object value)
        {
            return new Setter(property, value);
        }

        private static SetterBase ResourceSetter(AvaloniaProperty property, string resourceKey)
        {
            // DynamicResourceExtension looks the key up in the resources visible from each matched
            // element. The value follows later changes to that resource.
            return new Setter(property, new DynamicResourceExtension(resourceKey));
        }
    }
}
