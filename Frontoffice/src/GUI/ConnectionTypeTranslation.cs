/*
 * Translates a connection type into display text by looking up the resource named
 * "Settings_Hardware_Device_ConnectionType_" plus the value, or an empty string when the lookup
 * gives null; ConvertBack returns its input unchanged.
 */
using System;
using System.Globalization;
using Avalonia;
using Avalonia.Controls;
using AvaloniaTools;
using Avalonia.Data.Converters;

namespace Frontoffice.GUI
{
  public class ConnectionTypeTranslation : IValueConverter
  {
    public Object Convert(Object Value, Type TargetType, Object Parameter, CultureInfo Culture)
    {
      return (Application.Current.FindResource("Settings_Hardware_Device_ConnectionType_" + Value) ?? "");
    }
    
    public Object ConvertBack(Object Value, Type TargetType, Object Parameter, CultureInfo Culture)
    {
      return Value;
    }
  }
}
