using System;
using Avalonia.Controls.Primitives;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Styling;
using Frontoffice.GUI.Theme;

namespace CompiledAvaloniaXaml
{
    /// <summary>
    /// The styles of avares://Frontoffice/GUI/Theme/ThemeReceiptTotals.axaml, included by that
    /// file (which holds the template they point at).
    /// </summary>
    internal class ThemeReceiptTotalsStyles : Styles
    {
        public ThemeReceiptTotalsStyles()
        {
            Theme_ThemeReceiptTotals.PopulateThemeReceiptTotals(null, this);
        }
    }

    partial class Theme_ThemeReceiptTotals
    {
        public static Styles BuildThemeReceiptTotals(IServiceProvider serviceProvider)
        {
            Styles styles = new Styles();
            PopulateThemeReceiptTotals(serviceProvider, styles);
            return styles;
        }
        public static void PopulateThemeReceiptTotals(IServiceProvider serviceProvider, Styles rootInstance)
        {
            var style = new Style();
            style.Selector = Selectors.OfType(null, typeof(ThemeReceiptTotals));
            {
                var setter = new Setter();
                setter.Property = TemplatedControl.TemplateProperty;
                // The template body is the resource ThemeReceiptTotalsTemplate of
                // ThemeReceiptTotals.axaml, built for each templated instance.
                setter.Value = new DynamicResourceExtension("ThemeReceiptTotalsTemplate");
                style.Setters.Add(setter);
            }
            rootInstance.Add(style);
        }
        public static Styles CreateThemeReceiptTotals(IServiceProvider serviceProvider)
        {
            Styles styles = new Styles();
            PopulateThemeReceiptTotals(serviceProvider, styles);
            return styles;
        }
    }
}
