/*
 * Turns a bound value into an image. The value's string form is passed as a path to
 * Platform.Storage.GetLocalFileStream, and a new Bitmap is built from that stream on each
 * conversion. ConvertBack yields null.
 */
using System;
using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media.Imaging;
using CheckoutCore;
using Bitmap = Avalonia.Media.Imaging.Bitmap;

namespace Frontoffice.Converters;

public class StorageImage: IValueConverter
{
    public object? Convert(object? Value, Type TargetType, object? Parameter, CultureInfo Culture)
    {
        return new Bitmap(Platform.Storage.GetLocalFileStream(Value.ToString()));
    }

    public object? ConvertBack(object? Value, Type TargetType, object? Parameter, CultureInfo Culture)
    {
        return null;
    }
}
