/*
 * Builds the Citrus palette as resources on an Avalonia Style. CitrusPalette's constructor hands
 * itself to StyleFactory.PopulateThemeResources, which fills the style's resource dictionary
 * through three local helpers. AddColor stores fixed Color values. AddDynamicBrush makes a
 * SolidColorBrush whose Color is bound to a colour key, so the brush follows that key.
 * AddTintedBrush makes a fixed-colour brush at reduced opacity. Most brushes are derived from the
 * colour keys added first, while the notification backgrounds carry their own colours, and a few
 * sizes, a thickness and an opacity are stored as plain values.
 */
namespace CompiledAvaloniaXaml {
    using System;
    using Avalonia;
    using Avalonia.Controls;
    using Avalonia.Data;
    using Avalonia.Markup.Xaml.MarkupExtensions;
    using Avalonia.Media;
    using Avalonia.Styling;

    /// <summary>
    /// The palette as a style, included by avares://Citrus.Avalonia/Citrus.xaml.
    /// </summary>
    internal class CitrusPalette : Style {
        /// <summary>
        /// The resources are filled in the constructor, so every CitrusPalette instance gets its
        /// own complete set of colours and brushes the moment it is created.
        /// </summary>
        public CitrusPalette() {
            StyleFactory.PopulateThemeResources(null, this);
        }
    }

    internal partial class StyleFactory {
        /// <summary>
        /// Writes every palette entry into style.Resources with Add. Each key in the calls below is
        /// distinct.
        /// </summary>
        public static void PopulateThemeResources(IServiceProvider serviceProvider, Style style) {
            // Stores a Color struct rather than a brush. Color.FromUInt32 reads the number as a
            // packed ARGB value.
            void AddColor(string key, uint argb) {
                style.Resources.Add(key, Color.FromUInt32(argb));
            }

            // A new brush is created for each key, so no two brush keys share an instance. The
            // optional opacity is applied on top of whatever alpha the bound colour has.
            void AddDynamicBrush(string key, string colorKey, double? opacity = null) {
                SolidColorBrush brush = new SolidColorBrush();
                // The colour is looked up from the style's resources, wherever the style is added.
                brush.Bind(SolidColorBrush.ColorProperty, style.GetResourceObservable(colorKey));
                // When no opacity is passed, the brush keeps its default opacity.
                if (opacity.HasValue) {
                    brush.Opacity = opacity.Value;
                }
                style.Resources.Add(key, brush);
            }

            // Unlike AddDynamicBrush, the colour is fixed at creation and not bound to any key.
            // Overriding a colour key therefore has no effect on these brushes.
            void AddTintedBrush(string key, uint argb) {
                style.Resources.Add(key, new SolidColorBrush {
                    Color = Color.FromUInt32(argb),
                    Opacity = 0.75
                });
            }

            // The first three accent keys are given the same literal value, but each is a separate
            // key that can be overridden on its own.
            AddColor("ThemeAccentColor", 4278215611u);
            AddColor("ThemeAccentColor2", 4278215611u);
            AddColor("ThemeAccentColor3", 4278215611u);
            AddColor("ThemeAccentColor4", 4278206350u);
            AddColor("ThemeAccentBadgeColor", 805331899u);
            AddColor("ThemeCardColor", uint.MaxValue);
            AddColor("ThemeBackgroundColor", 4293717228u);
            AddColor("ThemeBorderLowColor", 4294177779u);
            AddColor("ThemeBorderMidColor", 4293717228u);
            AddColor("ThemeBorderHighColor", 4289374890u);
            AddColor("ThemeControlLowColor", 4287007129u);
            AddColor("ThemeControlMidColor", 4294309365u);
            AddColor("ThemeControlMidHighColor", 4290954185u);
            AddColor("ThemeControlHighColor", 4285032552u);
            AddColor("ThemeControlVeryHighColor", 4284177243u);
            AddColor("ThemeControlHighlightLowColor", 4293980400u);
            AddColor("ThemeControlHighlightMidColor", 4291875024u);
            AddColor("ThemeControlHighlightHighColor", 4286611584u);
            AddColor("ThemeForegroundColor", 4278190080u);
            AddColor("ThemeForegroundLowColor", 4286611584u);
            AddColor("HighlightBadgeColor", 821918976u);
            AddColor("HighlightColor", 4294802688u);
            AddColor("HighlightHoverColor", 4293750016u);
            AddColor("HighlightForegroundColor", uint.MaxValue);
            AddColor("ErrorColor", 4294901760u);
            AddColor("ErrorLowColor", 2868838400u);

            // Each brush key is paired with the colour key of matching name. Changing a colour
            // resource therefore recolours its brush without replacing the brush object.
            AddDynamicBrush("ThemeCardBrush", "ThemeCardColor");
            AddDynamicBrush("ThemeBackgroundBrush", "ThemeBackgroundColor");
            AddDynamicBrush("ThemeBorderLowBrush", "ThemeBorderLowColor");
            AddDynamicBrush("ThemeBorderMidBrush", "ThemeBorderMidColor");
            AddDynamicBrush("ThemeBorderHighBrush", "ThemeBorderHighColor");
            AddDynamicBrush("ThemeControlLowBrush", "ThemeControlLowColor");
            AddDynamicBrush("ThemeControlMidBrush", "ThemeControlMidColor");
            AddDynamicBrush("ThemeControlMidHighBrush", "ThemeControlMidHighColor");
            AddDynamicBrush("ThemeControlHighBrush", "ThemeControlHighColor");
            AddDynamicBrush("ThemeControlVeryHighBrush", "ThemeControlVeryHighColor");
            AddDynamicBrush("ThemeControlHighlightLowBrush", "ThemeControlHighlightLowColor");
            AddDynamicBrush("ThemeControlHighlightMidBrush", "ThemeControlHighlightMidColor");
            AddDynamicBrush("ThemeControlHighlightHighBrush", "ThemeControlHighlightHighColor");
            AddDynamicBrush("ThemeForegroundBrush", "ThemeForegroundColor");
            AddDynamicBrush("ThemeForegroundLowBrush", "ThemeForegroundLowColor");
            AddDynamicBrush("HighlightBrush", "HighlightColor");
            AddDynamicBrush("HighlightBadgeBrush", "HighlightBadgeColor");
            AddDynamicBrush("HighlightHoverBrush", "HighlightHoverColor");
            AddDynamicBrush("HighlightForegroundBrush", "HighlightForegroundColor");
            AddDynamicBrush("ThemeAccentBrush", "ThemeAccentColor");
            AddDynamicBrush("ThemeAccentBrush2", "ThemeAccentColor2");
            AddDynamicBrush("ThemeAccentBrush3", "ThemeAccentColor3");
            AddDynamicBrush("ThemeAccentBrush4", "ThemeAccentColor4");
            AddDynamicBrush("ThemeAccentBadgeBrush", "ThemeAccentBadgeColor");
            AddDynamicBrush("ErrorBrush", "ErrorColor");
            AddDynamicBrush("ErrorLowBrush", "ErrorLowColor");

            // The notification backgrounds all use a fixed opacity of 0.75, applied through
            // AddTintedBrush.
            AddTintedBrush("NotificationCardBackgroundBrush", 4282664004u);
            AddTintedBrush("NotificationCardInformationBackgroundBrush", 4278221516u);
            AddTintedBrush("NotificationCardSuccessBackgroundBrush", 4280262213u);
            AddTintedBrush("NotificationCardWarningBackgroundBrush", 4294816552u);
            AddTintedBrush("NotificationCardErrorBackgroundBrush", 4290584620u);

            // Both picker highlight fills track ThemeAccentColor at opacity 0.4, so they shift
            // whenever the accent colour changes.
            AddDynamicBrush("DatePickerFlyoutPresenterHighlightFill", "ThemeAccentColor", 0.4);
            AddDynamicBrush("TimePickerFlyoutPresenterHighlightFill", "ThemeAccentColor", 0.4);

            // This brush is a plain fixed brush and is not bound to any colour key.
            style.Resources.Add("ThemeControlTransparentBrush", new SolidColorBrush {
                Color = Colors.Transparent
            });
            // The thickness is one unit on all four sides.
            style.Resources.Add("ThemeBorderThickness", new Thickness(1.0, 1.0, 1.0, 1.0));
            style.Resources.Add("ThemeDisabledOpacity", 0.5);
            // The sizes are written as double literals, so the dictionary holds boxed doubles
            // rather than ints.
            style.Resources.Add("FontSizeSmall", 13.0);
            style.Resources.Add("FontSizeNormal", 14.0);
            style.Resources.Add("FontSizeLarge", 14.0);
            style.Resources.Add("ScrollBarThickness", 18.0);
            style.Resources.Add("ScrollBarThumbThickness", 8.0);
            style.Resources.Add("IconElementThemeHeight", 20.0);
            style.Resources.Add("IconElementThemeWidth", 20.0);
        }
    }
}
