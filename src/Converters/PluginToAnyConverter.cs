using Avalonia.Data.Converters;
using Avalonia.Media;
using CommunityToolkit.Mvvm.DependencyInjection;
using IxlaTo.Models;
using IxlaTo.Services;
using System;
using System.Globalization;
using System.Linq;

namespace IxlaTo.Converters;

/// <summary>
/// What a project card and the details show, chosen by the parameter: pb_color (a progress value's
/// colour), project_state and project_state_color (a Project's state badge), localization_team (the
/// Project's team from the tenants list) and installation_type (a ProjectData's install type).
/// </summary>
public class PluginToAnyConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        switch (parameter as string, value)
        {
            case ("pb_color", int percent):
                var color = Statics.GetProjectStateSolidColorPaint(percent).Color;
                return new SolidColorBrush(Color.FromArgb(color.Alpha, color.Red, color.Green, color.Blue));
            case ("project_state", Project project):
                return project.status;
            case ("project_state_color", Project project):
                return Statics.GetProjectStateSolidColorBrush(project);
            case ("localization_team", Project project):
                var tenants = Ioc.Default.GetRequiredService<IInstallatorService>().Tenants;
                return tenants?.FirstOrDefault(t => t.id == project.tenant_id)?.name;
            case ("installation_type", ProjectData projectData):
                return Statics.FirstLetterToUpper(projectData.install_type.ToString());
            default:
                return null;
        }
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
}
