/*
 * The contract every logger keeps: four level flags, then the same five overloads for each of
 * Debug, Info, Warn and Error. These are caller-info, message, exception, message with exception,
 * and format with arguments. In the caller-info overloads the compiler fills in the member name,
 * file path and line at the call site, so callers pass only the type and the message.
 */
using System.Runtime.CompilerServices;

namespace CymeNia.Logging;

/// <summary>
/// A log that every part writes to through <see cref="ProxyLogger"/>; the app hands in its own.
/// </summary>
public interface ILogger
{
    bool IsDebugEnabled { get; }
    bool IsInfoEnabled { get; }
    bool IsWarnEnabled { get; }
    bool IsErrorEnabled { get; }

    void Debug(Type callerType, string message, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0);
    void Debug(string message);
    void Debug(Exception ex);
    void Debug(string message, Exception ex);
    void DebugFormat(string format, params object[] args);

    void Info(Type callerType, string message, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0);
    void Info(string message);
    void Info(Exception ex);
    void Info(string message, Exception ex);
    void InfoFormat(string format, params object[] args);

    void Warn(Type callerType, string message, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0);
    void Warn(string message);
    void Warn(Exception ex);
    void Warn(string message, Exception ex);
    void WarnFormat(string format, params object[] args);

    /// <summary>
    /// Here message defaults to empty, while ConsoleLogger gives it no default; a call made through
    /// ILogger without a message uses this default.
    /// </summary>
    void Error(Type callerType, object ex, string message = "", [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0);
    void Error(string message);
    void Error(Exception ex);
    void Error(string message, Exception ex);
    void ErrorFormat(string format, params object[] args);
}
