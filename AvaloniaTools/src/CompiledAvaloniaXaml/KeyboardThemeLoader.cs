/*
 * Builds the on-screen keyboard's colour resources in code: a Styles object whose resources hold
 * one theme dictionary for the dark variant and one for the light, each filled with the same eight
 * keys. KeyboardThemeStyles and CreateKeyboardStyles both go through PopulateStyles.
 * PopulateStyles calls the Create*Theme methods, and each of those allocates a dictionary and
 * hands it to the matching Populate*Theme.
 */
using System;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Styling;

namespace CompiledAvaloniaXaml
{
    /// <summary>
    /// The keyboard colours as styles, included by avares://AvaloniaTools/OnScreenKeyBoard/OnScreenKeyBoard.axaml.
    /// </summary>
    internal class KeyboardThemeStyles : Styles, IResourceNode
    {
        /// <summary>
        /// Fills itself at construction, so a plain new instance already carries both theme
        /// dictionaries; no service provider is supplied.
        /// </summary>
        public KeyboardThemeStyles()
        {
            KeyboardThemeLoader.PopulateStyles(null, this);
        }

        // Its resources are only theme dictionaries, which Avalonia does not count here; without
        // this, resource look-ups pass these styles by.
        bool IResourceNode.HasResources => true;
    }

    internal partial class KeyboardThemeLoader
    {
        public static Styles CreateKeyboardStyles(IServiceProvider sp)
        {
            Styles styles = new Styles();
            PopulateStyles(sp, styles);
            return styles;
        }

        public static void PopulateStyles(IServiceProvider sp, Styles rootObject)
        {
            // Indexer assignment replaces any dictionary already set for the variant, so calling
            // this twice on the same Styles swaps in fresh dictionaries instead of adding
            // duplicates.
            rootObject.Resources.ThemeDictionaries[ThemeVariant.Dark] = CreateDarkTheme(sp);
            rootObject.Resources.ThemeDictionaries[ThemeVariant.Light] = CreateLightTheme(sp);
        }

        /// <summary>
        /// Keys here must match those in PopulateLightTheme one for one, so a lookup finds a value
        /// whichever variant is active.
        /// </summary>
        public static void PopulateDarkTheme(IServiceProvider sp, ResourceDictionary rootObject)
        {
            rootObject.Add("KeyboardOverlayBackground", SolidColorBrush.Parse("#3f3f3f"));
            rootObject.Add("KeyboardButtonBackground", SolidColorBrush.Parse("#262626"));
            rootObject.Add("KeyboardButtonForeground", SolidColorBrush.Parse("#cccccc"));
            rootObject.Add("KeyboardButtonPressedBackground", SolidColorBrush.Parse("#333333"));
            // BoxShadow text reads offset x, offset y, blur, spread, colour: a hard shadow 2 units
            // straight below the key, with no blur or spread.
            rootObject.Add("KeyboardButtonBoxShadow", BoxShadows.Parse("0 2 0 0 #4b4b4b"));
            rootObject.Add("KeyboardButtonFunctionBackground", SolidColorBrush.Parse("#333333"));
            rootObject.Add("KeyboardButtonFunctionPressedBackground", SolidColorBrush.Parse("#666666"));
            rootObject.Add("KeyboardButtonFunctionBoxShadow", BoxShadows.Parse("0 2 0 0 #4b4b4b"));
        }

        public static ResourceDictionary CreateDarkTheme(IServiceProvider sp)
        {
            // A new dictionary per call gives each Styles its own brush instances rather than
            // shared ones.
            ResourceDictionary theme = new ResourceDictionary();
            PopulateDarkTheme(sp, theme);
            return theme;
        }

        public static void PopulateLightTheme(IServiceProvider sp, ResourceDictionary rootObject)
        {
            // The light variant reverses the contrast: a pale overlay and white keys with dark
            // text, and function keys turn white when pressed instead of darkening.
            rootObject.Add("KeyboardOverlayBackground", SolidColorBrush.Parse("#ededed"));
            rootObject.Add("KeyboardButtonBackground", SolidColorBrush.Parse("#ffffff"));
            rootObject.Add("KeyboardButtonForeground", SolidColorBrush.Parse("#333333"));
            rootObject.Add("KeyboardButtonPressedBackground", SolidColorBrush.Parse("#cccccc"));
            rootObject.Add("KeyboardButtonBoxShadow", BoxShadows.Parse("0 2 0 0 #cccccc"));
            rootObject.Add("KeyboardButtonFunctionBackground", SolidColorBrush.Parse("#cccccc"));
            rootObject.Add("KeyboardButtonFunctionPressedBackground", SolidColorBrush.Parse("#ffffff"));
            rootObject.Add("KeyboardButtonFunctionBoxShadow", BoxShadows.Parse("0 2 0 0 #999999"));
        }

        public static ResourceDictionary CreateLightTheme(IServiceProvider sp)
        {
            ResourceDictionary theme = new ResourceDictionary();
            PopulateLightTheme(sp, theme);
            return theme;
        }
    }
}
