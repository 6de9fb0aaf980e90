using Avalonia.Data.Converters;
using System;
using System.Globalization;
using System.IO;

namespace IxlaTo.Converters;

/// <summary>
/// Turns a project's thumbnail into the address the image loader fetches: a path relative to the
/// download base gets that base; a full address or a file path stays as it is.
/// </summary>
public class StringToImageConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is not string image || image.Length == 0)
            return null;
        return image.Contains("://") || Path.IsPathRooted(image) ? image : Statics.plugin_download_url + image;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
}
