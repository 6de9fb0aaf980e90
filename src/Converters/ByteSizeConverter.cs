using Avalonia.Data.Converters;
using System;
using System.Globalization;

namespace IxlaTo.Converters;

/// <summary>
/// A size in megabytes as text: under 1 MB in KB, from 1024 MB in GB.
/// </summary>
public class ByteSizeConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is not double megabytes)
            return null;
        if (megabytes < 1)
            return $"{megabytes * 1024:0.#} KB";
        return megabytes < 1024 ? $"{megabytes:0.##} MB" : $"{megabytes / 1024:0.##} GB";
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
}
