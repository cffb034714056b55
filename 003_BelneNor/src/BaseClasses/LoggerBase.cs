/*
 * Abstract ILogger that implements every overload by building text and passing it to four abstract
 * sink methods, each under one per-instance lock. Caller-info overloads prefix the file, line,
 * type and member. Exception overloads add the exception type and stack trace. Debug output is
 * switched off: every Debug overload ends in the empty Debug(string), so LogDebugMessage is never
 * reached from here.
 */
using System;
using System.Runtime.CompilerServices;
using CymeNia.Logging;

namespace BelneNor.BaseClasses;

public abstract class LoggerBase : ILogger
{
    /// <summary>
    /// The outer overloads lock and then call the string overloads, which lock again; Monitor locks
    /// are reentrant, so the same thread does not deadlock.
    /// </summary>
    private readonly object _lock = new();

    public bool IsDebugEnabled => false; // Force disable debug logging.
    public bool IsInfoEnabled => true;
    public bool IsWarnEnabled => true;
    public bool IsErrorEnabled => true;

    public void Debug(Type callerType, string message, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
    {
        lock (_lock)
        {
            // Example prefix: "/src/Page.cs (42) - My.Type.Load: message".
            this.Debug($"{sourceFilePath} ({sourceLineNumber}) - {callerType}.{memberName}: {message}");
        }
    }

    /// <summary>
    /// Discards the message, so none of the Debug overloads produces output.
    /// </summary>
    public void Debug(string message)
    {
    }

    public void Debug(Exception ex)
    {
        lock (_lock)
        {
            var exceptionDetails = GetExceptionDetails(ex);
            this.Debug(FormatExceptionMessageText(string.Empty, exceptionDetails));
        }
    }

    public void Debug(string message, Exception ex)
    {
        lock (_lock)
        {
            var exceptionDetails = GetExceptionDetails(ex);
            this.Debug(FormatExceptionMessageText(message, exceptionDetails));
        }
    }

    /// <summary>
    /// string.Format throws FormatException when the placeholders do not match args, and the
    /// exception escapes the lock.
    /// </summary>
    public void DebugFormat(string format, params object[] args)
    {
        lock (_lock)
        {
            this.Debug(string.Format(format, args));
        }
    }

    public void Info(Type callerType, string message, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
    {
        lock (_lock)
        {
            this.Info($"{sourceFilePath} ({sourceLineNumber}) - {callerType}.{memberName}: {message}");
        }
    }

    public void Info(string message)
    {
        lock (_lock)
        {
            LogInfoMessage(message);
        }
    }

    public void Info(Exception ex)
    {
        lock (_lock)
        {
            var exceptionDetails = GetExceptionDetails(ex);
            this.Info(FormatExceptionMessageText(string.Empty, exceptionDetails));
        }
    }

    public void Info(string message, Exception ex)
    {
        lock (_lock)
        {
            var exceptionDetails = GetExceptionDetails(ex);
            this.Info(FormatExceptionMessageText(message, exceptionDetails));
        }
    }

    public void InfoFormat(string format, params object[] args)
    {
        lock (_lock)
        {
            this.Info(string.Format(format, args));
        }
    }

    public void Warn(Type callerType, string message, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
    {
        lock (_lock)
        {
            this.Warn($"{sourceFilePath} ({sourceLineNumber}) - {callerType}.{memberName}: {message}");
        }
    }

    public void Warn(string message)
    {
        lock (_lock)
        {
            LogWarnMessage(message);
        }
    }

    public void Warn(Exception ex)
    {
        lock (_lock)
        {
            var exceptionDetails = GetExceptionDetails(ex);
            this.Warn(FormatExceptionMessageText(string.Empty, exceptionDetails));
        }
    }

    public void Warn(string message, Exception ex)
    {
        lock (_lock)
        {
            var exceptionDetails = GetExceptionDetails(ex);
            this.Warn(FormatExceptionMessageText(message, exceptionDetails));
        }
    }

    public void WarnFormat(string format, params object[] args)
    {
        lock (_lock)
        {
            this.Warn(string.Format(format, args));
        }
    }

    /// <summary>
    /// ex may be an Exception or an UnhandledExceptionEventArgs. With no stack trace, either
    /// because it is neither type or because the exception was never thrown, only the location line
    /// is written, with no type.
    /// </summary>
    public void Error(Type callerType, object ex, string message, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
    {
        lock (_lock)
        {
            var exceptionDetails = GetExceptionDetails(ex);
            this.Error(string.IsNullOrWhiteSpace(exceptionDetails.Item2)
                       ? $"{sourceFilePath} ({sourceLineNumber}) - {callerType}.{memberName}: {message}"
                       : $"{exceptionDetails.Item1} occurred in {sourceFilePath} ({sourceLineNumber}) - {callerType}.{memberName}: {message}{Environment.NewLine}{exceptionDetails.Item2}");
        }
    }

    public void Error(string message)
    {
        lock (_lock)
        {
            LogErrorMessage(message);
        }
    }

    public void Error(Exception ex)
    {
        lock (_lock)
        {
            var exceptionDetails = GetExceptionDetails(ex);
            this.Error(FormatExceptionMessageText(string.Empty, exceptionDetails));
        }
    }

    public void Error(string message, Exception ex)
    {
        lock (_lock)
        {
            var exceptionDetails = GetExceptionDetails(ex);
            this.Error(FormatExceptionMessageText(message, exceptionDetails));
        }
    }

    public void ErrorFormat(string format, params object[] args)
    {
        lock (_lock)
        {
            this.Error(string.Format(format, args));
        }
    }


    /// <summary>
    /// The sinks are always called while the lock is held, so one instance never runs two sink
    /// calls at once.
    /// </summary>
    protected abstract void LogDebugMessage(string message);

    protected abstract void LogInfoMessage(string message);

    protected abstract void LogWarnMessage(string message);

    protected abstract void LogErrorMessage(string message);

    /// <summary>
    /// Gets the exception string type and stack trace.
    /// </summary>
    /// <param name="exception">The exception.</param>
    /// <returns>The exception details.</returns>
    private static Tuple<string, string> GetExceptionDetails(object exception)
    {
        // Unwraps the exception carried by unhandled-exception event args.
        var unhandledExceptionEventArgs = exception as UnhandledExceptionEventArgs;
        Exception exceptionObj;
        if (unhandledExceptionEventArgs != null)
        {
            exceptionObj = unhandledExceptionEventArgs.ExceptionObject as Exception;
        }
        else
        {
            exceptionObj = exception as Exception;
        }

        if (exceptionObj == null)
        {
            // Non-exception input gives empty type and trace, so formatted text starts with ": ".
            return new Tuple<string, string>(string.Empty, string.Empty);
        }

        // StackTrace is null for an exception that was never thrown.
        return new Tuple<string, string>(exceptionObj.GetType().ToString(), exceptionObj.StackTrace);
    }

    /// <summary>
    /// The format exception message text.
    /// </summary>
    /// <param name="exceptionDetails">
    /// The exception details.
    /// </param>
    /// <param name="message">
    /// The message.
    /// </param>
    /// <returns>
    /// The formatted exception message text.
    /// </returns>
    private static string FormatExceptionMessageText(string message, Tuple<string, string> exceptionDetails)
    {
        // Example: "System.InvalidOperationException: Save failed" followed by a newline and the
        // stack trace.
        return $"{exceptionDetails.Item1}: {message}{Environment.NewLine}{exceptionDetails.Item2}";
    }
}
