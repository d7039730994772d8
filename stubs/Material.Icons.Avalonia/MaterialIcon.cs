// Stands in for the Material.Icons.Avalonia package (served only for Avalonia 12): the MaterialIcon
// control, drawn from the icon data of the Material.Icons package.
using Avalonia;
using Avalonia.Controls.Primitives;
using Avalonia.Media;

namespace Material.Icons.Avalonia
{
    /// <summary>
    /// Shows the icon named by Kind in the foreground colour, scaled to the control's size; its
    /// template is in avares://Material.Icons.Avalonia/App.xaml.
    /// </summary>
    public class MaterialIcon : TemplatedControl
    {
        public static readonly StyledProperty<MaterialIconKind> KindProperty =
            AvaloniaProperty.Register<MaterialIcon, MaterialIconKind>(nameof(Kind));

        public static readonly DirectProperty<MaterialIcon, Geometry?> DataProperty =
            AvaloniaProperty.RegisterDirect<MaterialIcon, Geometry?>(nameof(Data), Icon => Icon.Data);

        private Geometry? _Data;

        public MaterialIconKind Kind
        {
            get => GetValue(KindProperty);
            set => SetValue(KindProperty, value);
        }

        public Geometry? Data
        {
            get => _Data;
            private set => SetAndRaise(DataProperty, ref _Data, value);
        }

        public MaterialIcon()
        {
            Data = Geometry.Parse(MaterialIconDataProvider.GetData(Kind));
        }

        protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs Change)
        {
            base.OnPropertyChanged(Change);
            if (Change.Property == KindProperty)
            {
                Data = Geometry.Parse(MaterialIconDataProvider.GetData(Kind));
            }
        }
    }
}
