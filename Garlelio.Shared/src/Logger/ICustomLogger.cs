/*
 * Logging contract with one general entry point and a shortcut per level. Because it extends
 * IDisposable, its owner must dispose it.
 */
using System;
using Microsoft.Extensions.Logging;

namespace Garlelio.Shared.Logger;

public interface ICustomLogger : IDisposable
{
    #region Methods

    void AddToLog(Exception exception, string message, LogLevel logLevel);
    /// <summary>
    /// Only the critical and error shortcuts carry an exception, and their message is optional. The
    /// lower levels take text alone.
    /// </summary>
    void AddCritical(Exception ex, string message = null);
    void AddError(Exception ex, string message = null);
    void AddWarning(string warning);
    void AddInfo(string info);
    void AddDebug(string debugInfo);
    void AddTrace(string trace);
    void ConfigureLogger(LoggerConfig config);

    #endregion
}
