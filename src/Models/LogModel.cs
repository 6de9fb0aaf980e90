/*
 * One entry of the install log.
 */
using IxlaTo.Enums;
using System;

namespace IxlaTo.Models;

public class LogModel
{
    public string ProjectName { get; set; }
    public string Message { get; set; }
    public LogLevel LogLevel { get; set; }
    public string LogLevelMsg { get; set; }
    /// <summary>
    /// When this is left null, LogService fills it with the current time.
    /// </summary>
    public string TimeStamp { get; set; }
    public Exception Exception { get; set; }
}
