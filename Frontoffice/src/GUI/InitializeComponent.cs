// The views are compiled with their x:Class; the name generator that would write these loaders is
// switched off (Directory.Build.props), so each partial window loads its view here.
using Avalonia.Markup.Xaml;

namespace Frontoffice.GUI;

public partial class OpenDrawerWindow { private void InitializeComponent() => AvaloniaXamlLoader.Load(this); }
public partial class SearchDepositWindow { private void InitializeComponent() => AvaloniaXamlLoader.Load(this); }
public partial class ManualDiscountWindow { private void InitializeComponent() => AvaloniaXamlLoader.Load(this); }
public partial class OpenPriceWindow { private void InitializeComponent() => AvaloniaXamlLoader.Load(this); }
public partial class ManualWeightWindow { private void InitializeComponent() => AvaloniaXamlLoader.Load(this); }
public partial class DescriptionsWindow { private void InitializeComponent() => AvaloniaXamlLoader.Load(this); }
public partial class ReceiptDetailsWindow { private void InitializeComponent() => AvaloniaXamlLoader.Load(this); }
public partial class SerialsWindow { private void InitializeComponent() => AvaloniaXamlLoader.Load(this); }
public partial class DrawersCountWindow { private void InitializeComponent() => AvaloniaXamlLoader.Load(this); }
public partial class LoginWindow { private void InitializeComponent() => AvaloniaXamlLoader.Load(this); }
public partial class SearchArticlesWindow { private void InitializeComponent() => AvaloniaXamlLoader.Load(this); }
public partial class MailAddressWindow { private void InitializeComponent() => AvaloniaXamlLoader.Load(this); }
public partial class RelationWindow { private void InitializeComponent() => AvaloniaXamlLoader.Load(this); }
public partial class ReportWindow { private void InitializeComponent() => AvaloniaXamlLoader.Load(this); }
