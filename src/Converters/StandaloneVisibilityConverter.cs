using Avalonia.Data.Converters;
using System;
using System.Globalization;

namespace IxlaTo.Converters;

/// <summary>
/// Visible when not a standalone installer: turns IsStandaloneInstaller round.
/// </summary>
public class StandaloneVisibilityConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is bool standalone ? !standalone : null;

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
}
