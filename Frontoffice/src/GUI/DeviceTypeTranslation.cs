/*
 * Translates a device type into display text by looking up the resource named
 * "Settings_Hardware_Device_DeviceType_" plus the value, except that the "Tree_Add_New" resource
 * passes through unchanged; ConvertBack returns its input.
 */
using System;
using System.Globalization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data.Converters;
using AvaloniaTools;

namespace Frontoffice.GUI
{
  public class DeviceTypeTranslation : IValueConverter
  {
    public Object Convert(Object Value, Type TargetType, Object Parameter, CultureInfo Culture)
    {
      // The add-new placeholder is returned as it is rather than used to build a lookup key.
      if (Value == Application.Current.FindResource("Tree_Add_New"))
        return Value;
      return Application.Current.FindResource("Settings_Hardware_Device_DeviceType_" + Value);
    }
    
    public Object ConvertBack(Object Value, Type TargetType, Object Parameter, CultureInfo Culture)
    {
      return Value;
    }
  }
}
