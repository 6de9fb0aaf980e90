/*
 * Maps a LogLevel to the icon name its log row shows or, when the binding parameter is exactly
 * "color", to the brush for that icon; any other value gives null.
 */
using Avalonia.Data.Converters;
using Avalonia.Media;
using IxlaTo.Enums;
using System;
using System.Globalization;

namespace IxlaTo.Converters;

/// <summary>
/// A log entry's level as its icon, or with the parameter "color" as the icon's colour.
/// </summary>
public class IntLoggerToImageConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is not LogLevel level)
            return null;
        // The parameter is compared as a string, so a null or non-string parameter falls through
        // to the icon names.
        if (parameter as string == "color")
        {
            // CRITICAL, and any number outside the named levels, takes the default arm here and in
            // the icon switch below.
            return level switch
            {
                LogLevel.INFO => Brushes.Green,
                LogLevel.WARNING => Brushes.Orange,
                LogLevel.ERROR => Brushes.Red,
                _ => Brushes.DarkRed
            };
        }
        return level switch
        {
            LogLevel.INFO => "fa-solid fa-circle-info",
            LogLevel.WARNING => "fa-solid fa-triangle-exclamation",
            LogLevel.ERROR => "fa-solid fa-circle-xmark",
            _ => "fa-solid fa-skull"
        };
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
}
