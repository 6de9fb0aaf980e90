/*
 * The severity of a log entry, from least to most serious.
 */
namespace IxlaTo.Enums;

public enum LogLevel
{
    INFO,
    WARNING,
    ERROR,
    CRITICAL
}
