/*
 * Keeps the log entries and takes new ones.
 */
using IxlaTo.Models;
using System.Collections.ObjectModel;

namespace IxlaTo.Services;

public interface ILogService
{
    ObservableCollection<LogModel> LogItems { get; }

    void LogManager(LogModel log);
}
