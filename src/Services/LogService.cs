using Avalonia.Threading;
using IxlaTo.Models;
using System;
using System.Collections.ObjectModel;
using System.IO;

namespace IxlaTo.Services;

/// <summary>
/// The install log: the entries the logger panel shows, each also written to IxlaTo.log in the
/// application folder.
/// </summary>
public class LogService : ILogService
{
    private readonly LogLogger _logger = new(Path.Combine(Statics.application_root, "IxlaTo.log"));

    public ObservableCollection<LogModel> LogItems { get; } = new();

    public void LogManager(LogModel log)
    {
        log.TimeStamp ??= DateTime.Now.ToString("# dd.MM.yyyy HH:mm:ss #");
        _logger.WriteLogProject(log.ProjectName ?? "Manager", "LogManager", log.LogLevel, log.Message, log.Exception?.Message ?? "");
        // The panel's list may only change on the UI thread.
        if (Dispatcher.UIThread.CheckAccess())
            LogItems.Add(log);
        else
            Dispatcher.UIThread.Post(() => LogItems.Add(log));
    }
}
