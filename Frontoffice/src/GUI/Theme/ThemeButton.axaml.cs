/*
 * Turns one POS button configuration into a styled, clickable tile: AttachButtonProperties copies
 * the configuration's text, icon, colour class and thumbnail into the styled properties, and the
 * static class handlers keep the read-only HasText, HasIcon and HasImageSource flags in step with
 * them. The pointer handlers toggle the :pressed and :pointerover pseudo-classes and do nothing
 * while the control is disabled. On release, FireButtonEvent finds the MainWindow above the
 * button, passes it the stored configuration, and then hides the ThemeOverlay above the button if
 * that overlay has AutoClose set. Reset swaps in an empty configuration and disables the button.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using CheckoutCore;
using Newtonsoft.Json.Linq;
using System;
using Avalonia.Input;
using Avalonia.Media;
using Material.Icons;
using Avalonia.Media.Imaging;
using System.Threading.Tasks;

namespace Frontoffice.GUI.Theme
{
    public class ThemeButton : TemplatedControl
    {

        /// <summary>
        /// Falls back to Transparent, so a button with no Color set paints no background of its
        /// own.
        /// </summary>
        public static readonly StyledProperty<IBrush> ColorProperty = AvaloniaProperty.Register<ThemeButton, IBrush>("Color" , Brushes.Transparent);

        public IBrush Color
        {
            get => GetValue(ColorProperty);
            set => SetValue(ColorProperty , value);
        }

        public static readonly StyledProperty<IBrush> IconColorProperty = AvaloniaProperty.Register<ThemeButton, IBrush>("IconColor", defaultBindingMode: Avalonia.Data.BindingMode.OneWay);

        public IBrush IconColor
        {
            get => GetValue(IconColorProperty);
            set => SetValue(IconColorProperty, value);
        }

        /// <summary>
        /// Nullable. Defaults to 0.85 unless a style or binding overrides it.
        /// </summary>
        public static readonly StyledProperty<double?> PointerOverOpacityProperty = AvaloniaProperty.Register<ThemeButton, double?>("PointerOverOpacity", defaultBindingMode: Avalonia.Data.BindingMode.OneWay, defaultValue: 0.85);

        public double? PointerOverOpacity
        {
            get => GetValue(PointerOverOpacityProperty);
            set => SetValue(PointerOverOpacityProperty, value);
        }

        public static readonly StyledProperty<IBrush> PointerPressedColorProperty = AvaloniaProperty.Register<ThemeButton, IBrush>("PointerPressedColor", defaultBindingMode: Avalonia.Data.BindingMode.OneWay);

        public IBrush PointerPressedColor
        {
            get => GetValue(PointerPressedColorProperty);
            set => SetValue(PointerPressedColorProperty, value);
        }

        public static readonly StyledProperty<IBrush> PointerPressedBorderBrushProperty = AvaloniaProperty.Register<ThemeButton, IBrush>("PointerPressedBorderBrush", defaultBindingMode: Avalonia.Data.BindingMode.OneWay);

        public IBrush PointerPressedBorderBrush
        {
            get => GetValue(PointerPressedBorderBrushProperty);
            set => SetValue(PointerPressedBorderBrushProperty, value);
        }

        public static readonly StyledProperty<IBrush> ActiveColorProperty = AvaloniaProperty.Register<ThemeButton, IBrush>("ActiveColor", defaultBindingMode: Avalonia.Data.BindingMode.OneWay);

        public IBrush ActiveColor 
        {
            get => GetValue(ActiveColorProperty);
            set => SetValue(ActiveColorProperty, value);
        }

        public static readonly StyledProperty<IBrush> ActiveBorderBrushProperty = AvaloniaProperty.Register<ThemeButton, IBrush>("ActiveBorderBrush", defaultBindingMode: Avalonia.Data.BindingMode.OneWay);

        public IBrush ActiveBorderBrush 
        {
            get => GetValue(ActiveBorderBrushProperty);
            set => SetValue(ActiveBorderBrushProperty, value);
        }

        public static readonly StyledProperty<string> TextProperty = AvaloniaProperty.Register<ThemeButton, string>("Text", string.Empty);

        public string Text 
        {
            get => GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        /// <summary>
        /// Only HandleTextPropertyChange writes this flag, through the private setter, so it cannot
        /// be set from outside.
        /// </summary>
        public static readonly StyledProperty<bool> HasTextProperty = AvaloniaProperty.Register<ThemeButton, bool>("HasText" , defaultValue: false);

        public bool HasText
        {
            get => GetValue(HasTextProperty);
            private set => SetValue(HasTextProperty, value);
        }

        /// <summary>
        /// Box is the default and also marks "no icon": HandleIconPropertyChange sets HasIcon to
        /// false for Box, and ParseMaterialIcon returns Box for any value it cannot parse. A
        /// configuration that explicitly asks for Box therefore looks the same as one with no icon.
        /// </summary>
        public static readonly StyledProperty<MaterialIconKind> IconProperty = AvaloniaProperty.Register<ThemeButton, MaterialIconKind>("Icon", defaultValue: MaterialIconKind.Box);

        public MaterialIconKind Icon
        {
            get => GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }

        public static readonly StyledProperty<bool> HasIconProperty = AvaloniaProperty.Register<ThemeButton , bool>("HasIcon" , defaultValue: false);

        public bool HasIcon
        {
            get => GetValue(HasIconProperty);
            private set => SetValue(HasIconProperty, value);
        }

        public static readonly StyledProperty<IImage> ImageSourceProperty = AvaloniaProperty.Register<ThemeButton, IImage>("ImageSource");

        public IImage ImageSource
        {
            get => GetValue(ImageSourceProperty);
            set => SetValue(ImageSourceProperty, value);
        }

        public static readonly StyledProperty<bool> HasImageSourceProperty = AvaloniaProperty.Register<ThemeButton, bool>("HasImageSource", defaultValue: false);

        public bool HasImageSource
        {
            get => GetValue(HasImageSourceProperty);
            private set => SetValue(HasImageSourceProperty, value);
        }

        /// <summary>Scales of the image/icon in the templates (ButtonScale times the X/Y scale).</summary>
        public static readonly StyledProperty<double> ButtonScaleProperty = AvaloniaProperty.Register<ThemeButton, double>("ButtonScale", 1.0);

        public double ButtonScale
        {
            get => GetValue(ButtonScaleProperty);
            set => SetValue(ButtonScaleProperty, value);
        }

        public static readonly StyledProperty<double> ButtonImageScaleXProperty = AvaloniaProperty.Register<ThemeButton, double>("ButtonImageScaleX", 1.0);

        public double ButtonImageScaleX
        {
            get => GetValue(ButtonImageScaleXProperty);
            set => SetValue(ButtonImageScaleXProperty, value);
        }

        public static readonly StyledProperty<double> ButtonImageScaleYProperty = AvaloniaProperty.Register<ThemeButton, double>("ButtonImageScaleY", 1.0);

        public double ButtonImageScaleY
        {
            get => GetValue(ButtonImageScaleYProperty);
            set => SetValue(ButtonImageScaleYProperty, value);
        }

        public static readonly StyledProperty<double> ButtonWithTextImageScaleXProperty = AvaloniaProperty.Register<ThemeButton, double>("ButtonWithTextImageScaleX", 1.0);

        public double ButtonWithTextImageScaleX
        {
            get => GetValue(ButtonWithTextImageScaleXProperty);
            set => SetValue(ButtonWithTextImageScaleXProperty, value);
        }

        public static readonly StyledProperty<double> ButtonWithTextImageScaleYProperty = AvaloniaProperty.Register<ThemeButton, double>("ButtonWithTextImageScaleY", 1.0);

        public double ButtonWithTextImageScaleY
        {
            get => GetValue(ButtonWithTextImageScaleYProperty);
            set => SetValue(ButtonWithTextImageScaleYProperty, value);
        }

        /// <summary>
        /// Found on the first press by walking up the parents. Only that lookup assigns it, so
        /// every later press reuses the window found then.
        /// </summary>
        private MainWindow MainWindowReference;

        // Set until the first press has looked for the overlay the button sits in (it started
        // unset, so auto-closing overlays never closed).
        private bool OverlayCheck = true;
        /// <summary>
        /// Stays null when the button is not inside a ThemeOverlay. The lookup runs only once,
        /// guarded by OverlayCheck.
        /// </summary>
        private ThemeOverlay OverlayReference;
        /// <summary>
        /// Null until AttachButtonProperties or Reset runs. FireButtonEvent passes it to
        /// HandlePOSAction exactly as stored.
        /// </summary>
        private POSConfigurationsButtonsDAO ButtonAction;

        /// <summary>The configuration the button fires (MainWindow.CloseOverlay finds the button by it).</summary>
        public POSConfigurationsButtonsDAO ButtonProperties => ButtonAction;

        /// <summary>
        /// The handlers are registered once for the whole class and run for each instance whenever
        /// Text, Icon or ImageSource changes, including changes made by AttachButtonProperties.
        /// </summary>
        static ThemeButton()
        {
            TextProperty.Changed.AddClassHandler<ThemeButton, string>((Button, Args) => Button.HandleTextPropertyChange(Args));
            IconProperty.Changed.AddClassHandler<ThemeButton, MaterialIconKind>((Button, Args) => Button.HandleIconPropertyChange(Args));
            ImageSourceProperty.Changed.AddClassHandler<ThemeButton, IImage>((Button, Args) => Button.HandleImagePropertyChange(Args));
        }

        /// <summary>
        /// Pseudo-classes are managed by hand here, because this is a TemplatedControl and does not
        /// get the press and hover states a Button provides.
        /// </summary>
        public ThemeButton()
        {
            PointerPressed += OnPointerPressed;
            PointerReleased += OnPointerReleased;
            PointerEntered += OnPointerEnter;
            PointerExited += OnPointerLeave;
        }

        /// <summary>
        /// The main window's action is awaited before the overlay is touched. An auto-closing
        /// overlay therefore stays visible until HandlePOSAction completes, and is hidden even when
        /// no MainWindow was found.
        /// </summary>
        private async Task FireButtonEvent()
        {
            if (MainWindowReference == null)
            {
                for (StyledElement Control = Parent; Control != null; Control = Control.Parent)
                {
                    if (Control is MainWindow Window)
                    {
                        MainWindowReference = Window;
                        break;
                    }
                }
            }
            if(MainWindowReference != null)
            {
                await MainWindowReference.HandlePOSAction(ButtonAction);
            }
            // The overlay search happens on the first press only, whether it finds an overlay or
            // not. If the button is later moved into a different overlay, that overlay is never
            // picked up.
            if(OverlayCheck)
            {
                for (StyledElement Control = Parent; Control != null; Control = Control.Parent)
                {
                    if (Control is ThemeOverlay Overlay)
                    {
                        OverlayReference = Overlay;
                        break;
                    }
                }
                OverlayCheck = false;
            }
            // The overlay is hidden by setting IsVisible, not removed, so it can be shown again
            // later.
            if(OverlayReference != null && OverlayReference.AutoClose)
            {
                OverlayReference.IsVisible = false;
            }
        }

        /// <summary>
        /// A release fires the action without checking for a matching press. The task from
        /// FireButtonEvent is not awaited, so this handler returns before the POS action has
        /// finished.
        /// </summary>
        private void OnPointerReleased(object Sender , PointerReleasedEventArgs Args)
        {
            // A disabled button, for example after Reset, neither fires nor changes its
            // pseudo-classes.
            if(!IsEnabled) { return; }
            PseudoClasses.Remove(":pressed");
            FireButtonEvent();
        }

        private void OnPointerPressed(object Sender , PointerPressedEventArgs Args)
        {

            if (!IsEnabled) { return; }
            PseudoClasses.Add(":pressed");
        }
       
        private void OnPointerLeave(object Sender , PointerEventArgs Args)
        {
            if (!IsEnabled) { return; }
            PseudoClasses.Remove(":pointerover");
        }

        private void OnPointerEnter(object Sender , PointerEventArgs Args)
        {
            if(!IsEnabled) { return; }
            PseudoClasses.Add(":pointerover");
        }

        /// <summary>
        /// Resets the button to its default
        /// </summary>
        public void Reset()
        {
            // The empty configuration clears text, icon, colour class and image, and
            // AttachButtonProperties re-enables the button. IsEnabled must therefore be set to
            // false after this call, or the reset button would stay clickable.
            AttachButtonProperties(new POSConfigurationsButtonsDAO());
            IsEnabled = false;
        }

        /// <summary>
        /// Fills the button button with the given properties
        /// </summary>
        /// <param name="Properties"></param>
        public void AttachButtonProperties(POSConfigurationsButtonsDAO Properties)
        {
            IsEnabled = true;
            ButtonAction = Properties;
            Text = Properties.button_displayText;
            Icon = ParseMaterialIcon(Properties.button_displayIcon);
            // Classes.Replace removes every non-pseudo class on the control and adds the parsed
            // one, so one colour class is left and any other style classes on the button are
            // dropped.
            Classes.Replace(Classes.Parse("Color" + (Properties.button_displayColor + 1)));
            // The article's thumbnail is used only when the article-image flag is exactly "Y" and
            // the article storage id is positive. In every other case the button's own stored
            // thumbnail is used.
            string? ThumbnailID = (Properties.button_displayImageFromArticle == "Y" && Properties.button_displayArticleImageStorageId > 0 ? Properties.button_displayArticleImageThumbnail : Properties.button_displayStorageThumbnail);
            if (ThumbnailID != null && ThumbnailID.Length > 0)
            {
                try
                {
                    // Any failure, such as a missing or unreadable file, leaves the button with no
                    // image instead of letting the exception escape.
                    ImageSource = new Bitmap(Platform.Storage.GetLocalFilePath(ThumbnailID)); 
                }
                catch(Exception)
                {
                    ImageSource = null;
                }
            } else
            {
                ImageSource = null;
            }
        }

        /// <summary>
        /// Converts a raw internal icon value into a material icon enumerable
        /// </summary>
        /// <param name="RawIcon"></param>
        /// <returns></returns>
        private MaterialIconKind ParseMaterialIcon(string RawIcon)
        {
            try
            {
                // Converts names written in kebab case into enum names. For example,
                // "mdi-cash-register" is lower-cased, has "mdi" removed and its edge dashes and
                // spaces trimmed to "cash-register", is split into "cash" and "register", and is
                // capitalised and joined into "CashRegister". Names without "mdi" or "-" go to
                // Enum.Parse unchanged, which matches case-sensitively. A null value, an empty
                // segment such as "a--b", or an unknown name throws, and the catch returns Box.
                if(RawIcon.Contains("mdi") || RawIcon.Contains("-"))
                {
                    string[] Strings = RawIcon.ToLower().Replace("mdi", "").Trim(new char[] { ' ', '-' }).Split("-");
                    for(Int32 I = 0; I < Strings.Length; I++)
                    {
                        Strings[I] = Char.ToUpper(Strings[I][0]) + Strings[I].Substring(1);
                    }
                    RawIcon = string.Join("", Strings);
                }
                return Enum.Parse<MaterialIconKind>(RawIcon);
            }
            catch (Exception){ }
            return MaterialIconKind.Box;
        }

        private void HandleTextPropertyChange(AvaloniaPropertyChangedEventArgs<string> Args)
        {
            // An empty string counts as no text, the same as null.
            HasText = Text != null && Text.Length > 0;
        }

        private void HandleIconPropertyChange(AvaloniaPropertyChangedEventArgs<MaterialIconKind> Args)
        {
            HasIcon = Icon != MaterialIconKind.Box;
        }

        private void HandleImagePropertyChange(AvaloniaPropertyChangedEventArgs<IImage> Args)
        {
            // Any non-null image counts; the image is not checked for content.
            HasImageSource = ImageSource != null;
        }

    }
}
