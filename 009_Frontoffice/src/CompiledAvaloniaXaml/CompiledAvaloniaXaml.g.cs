namespace CompiledAvaloniaXaml
{
    partial class fh
    {
        public static global::Avalonia.Styling.Styles ans(global::System.IServiceProvider sp)
        {
            global::Avalonia.Styling.Styles rv = new global::Avalonia.Styling.Styles();
            anr(sp, rv);
            return rv;
        }
        public static void ant(global::System.IServiceProvider sp, global::Avalonia.Styling.Styles rootInstance)
        {
            var __avalonia_xaml_types = new XamlIlContext.Context<global::Avalonia.Styling.Styles>(sp, new object[] { (object)global::CompiledAvaloniaXaml.fh.gt.Singleton }, "avares://Frontoffice/GUI/Theme/ThemeReceiptTotals.axaml")
            {RootObject = rootInstance, IntermediateRoot = rootInstance};
            __avalonia_xaml_types.PushParent(rootInstance);
            var __avalonia_xaml_stylecollection_1 = new global::Avalonia.Styling.Style();
            __avalonia_xaml_types.PushParent(__avalonia_xaml_stylecollection_1);
            __avalonia_xaml_stylecollection_1.Selector = global::Avalonia.Styling.Selectors.OfType(null, typeof(global::Frontoffice.GUI.Theme.ThemeReceiptTotals));
            var __avalonia_xaml_setters_1 = __avalonia_xaml_stylecollection_1.Setters;
            {
                var __avalonia_xaml_setter_1 = new global::Avalonia.Styling.Setter ();
                __avalonia_xaml_types.PushParent(__avalonia_xaml_setter_1);
                global::Avalonia.Styling.Setter __avalonia_xaml_setter_1_p = __avalonia_xaml_setter_1;
                __avalonia_xaml_setter_1.Property = global::Avalonia.Controls.Primitives.TemplatedControl.TemplateProperty;
                {
                    var __avalonia_xaml_xamltemplate_1= new global::Avalonia.Markup.Xaml.Templates.ControlTemplate ();
                    __avalonia_xaml_types.PushParent(__avalonia_xaml_xamltemplate_1);
                    __avalonia_xaml_xamltemplate_1.Content = global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV2<global::Avalonia.Controls.IControl>(new global::System.Func<global::System.IServiceProvider, object>(global::CompiledAvaloniaXaml.fh.XamlClosure_40.Build), __avalonia_xaml_types);
                    __avalonia_xaml_types.PopParent();
                    __avalonia_xaml_setter_1_p.Value = __avalonia_xaml_xamltemplate_1;
                }
                __avalonia_xaml_types.PopParent();
                __avalonia_xaml_setters_1.Add((global::Avalonia.Styling.ISetter)__avalonia_xaml_setter_1);
            }
            __avalonia_xaml_types.PopParent();
            rootInstance.Add((global::Avalonia.Styling.IStyle)__avalonia_xaml_stylecollection_1);
            __avalonia_xaml_types.PopParent();
            global::Avalonia.StyledElement __avalonia_xaml_temp_to_unname_1 = (object)rootInstance as global::Avalonia.StyledElement;
            if (__avalonia_xaml_temp_to_unname_1 != null)
            {
                global::Avalonia.Controls.NameScope.SetNameScope (__avalonia_xaml_temp_to_unname_1, __avalonia_xaml_types.AvaloniaNameScope);
            }
            __avalonia_xaml_types.AvaloniaNameScope.Complete();
        }
        public static global::Avalonia.Styling.Styles anu(global::System.IServiceProvider sp)
        {
            global::Avalonia.Styling.Styles rv = new global::Avalonia.Styling.Styles();
            ant(sp, rv);
            return rv;
        }
    }
}
