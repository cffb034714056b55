/*
 * Writes messages of every level to standard error, one line each, stamped with the local time to
 * the millisecond and the level name. Every overload ends in Write, which takes one lock so that
 * concurrent calls put out whole lines one at a time. The caller-info overloads put the source
 * file, line, caller type and member in front of the message. The exception overloads add the
 * exception's type and message, but not its stack trace. All four Is…Enabled flags are fixed at
 * true, so nothing is filtered.
 */
using System.Runtime.CompilerServices;

namespace CymeNia.Logging;

/// <summary>
/// Writes log messages to the console's error stream, one line a message with its level.
/// </summary>
public class ConsoleLogger : ILogger
{
    private readonly object _lock = new();

    public bool IsDebugEnabled => true;
    public bool IsInfoEnabled => true;
    public bool IsWarnEnabled => true;
    public bool IsErrorEnabled => true;

    public void Debug(Type callerType, string message, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
        => Write("DEBUG", Where(callerType, memberName, sourceFilePath, sourceLineNumber) + message);
    public void Debug(string message) => Write("DEBUG", message);
    public void Debug(Exception ex) => Write("DEBUG", Describe(ex));
    public void Debug(string message, Exception ex) => Write("DEBUG", message + " " + Describe(ex));
    /// <summary>
    /// string.Format throws when format is null or a placeholder has no matching argument, so such
    /// a call ends in an exception and logs nothing.
    /// </summary>
    public void DebugFormat(string format, params object[] args) => Write("DEBUG", string.Format(format, args));

    public void Info(Type callerType, string message, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
        => Write("INFO", Where(callerType, memberName, sourceFilePath, sourceLineNumber) + message);
    public void Info(string message) => Write("INFO", message);
    public void Info(Exception ex) => Write("INFO", Describe(ex));
    public void Info(string message, Exception ex) => Write("INFO", message + " " + Describe(ex));
    public void InfoFormat(string format, params object[] args) => Write("INFO", string.Format(format, args));

    public void Warn(Type callerType, string message, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
        => Write("WARN", Where(callerType, memberName, sourceFilePath, sourceLineNumber) + message);
    public void Warn(string message) => Write("WARN", message);
    public void Warn(Exception ex) => Write("WARN", Describe(ex));
    public void Warn(string message, Exception ex) => Write("WARN", message + " " + Describe(ex));
    public void WarnFormat(string format, params object[] args) => Write("WARN", string.Format(format, args));

    /// <summary>
    /// ex is typed object, so only an Exception adds its description; any other value, null
    /// included, is left out of the line.
    /// </summary>
    public void Error(Type callerType, object ex, string message, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
        => Write("ERROR", Where(callerType, memberName, sourceFilePath, sourceLineNumber) + message + (ex is Exception e ? " " + Describe(e) : string.Empty));
    public void Error(string message) => Write("ERROR", message);
    public void Error(Exception ex) => Write("ERROR", Describe(ex));
    public void Error(string message, Exception ex) => Write("ERROR", message + " " + Describe(ex));
    public void ErrorFormat(string format, params object[] args) => Write("ERROR", string.Format(format, args));

    private static string Where(Type callerType, string memberName, string sourceFilePath, int sourceLineNumber)
        => $"{Path.GetFileName(sourceFilePath)} ({sourceLineNumber}) - {callerType}.{memberName}: ";

    /// <summary>
    /// A null exception gives an empty string, so the message overloads then end with a trailing
    /// space.
    /// </summary>
    private static string Describe(Exception ex) => ex == null ? string.Empty : $"{ex.GetType()}: {ex.Message}";

    private void Write(string level, string message)
    {
        lock (_lock)
        {
            // Only the time of day is written, with no date, for example "14:03:07.125 WARN disk
            // low".
            Console.Error.WriteLine($"{DateTime.Now:HH:mm:ss.fff} {level} {message}");
        }
    }
}
