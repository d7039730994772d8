namespace CompiledAvaloniaXaml
{
    /// <summary>
    /// The styles of avares://Frontoffice/GUI/Theme/ThemeReceiptTotals.axaml, included by that
    /// file (which holds the template they point at).
    /// </summary>
    internal class ThemeReceiptTotalsStyles : global::Avalonia.Styling.Styles
    {
        public ThemeReceiptTotalsStyles()
        {
            fh.ant(null, this);
        }
    }

    partial class fh
    {
        public static global::Avalonia.Styling.Styles ans(global::System.IServiceProvider sp)
        {
            global::Avalonia.Styling.Styles rv = new global::Avalonia.Styling.Styles();
            ant(sp, rv);
            return rv;
        }
        public static void ant(global::System.IServiceProvider sp, global::Avalonia.Styling.Styles rootInstance)
        {
            var __avalonia_xaml_stylecollection_1 = new global::Avalonia.Styling.Style();
            __avalonia_xaml_stylecollection_1.Selector = global::Avalonia.Styling.Selectors.OfType(null, typeof(global::Frontoffice.GUI.Theme.ThemeReceiptTotals));
            var __avalonia_xaml_setters_1 = __avalonia_xaml_stylecollection_1.Setters;
            {
                var __avalonia_xaml_setter_1 = new global::Avalonia.Styling.Setter ();
                __avalonia_xaml_setter_1.Property = global::Avalonia.Controls.Primitives.TemplatedControl.TemplateProperty;
                // The template body is the resource ThemeReceiptTotalsTemplate of
                // ThemeReceiptTotals.axaml, built for each templated instance.
                __avalonia_xaml_setter_1.Value = new global::Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension("ThemeReceiptTotalsTemplate");
                __avalonia_xaml_setters_1.Add((global::Avalonia.Styling.SetterBase)__avalonia_xaml_setter_1);
            }
            rootInstance.Add((global::Avalonia.Styling.IStyle)__avalonia_xaml_stylecollection_1);
        }
        public static global::Avalonia.Styling.Styles anu(global::System.IServiceProvider sp)
        {
            global::Avalonia.Styling.Styles rv = new global::Avalonia.Styling.Styles();
            ant(sp, rv);
            return rv;
        }
    }
}
