/*
 * Contract for turning a message, an optional exception, a level and a timestamp into one log
 * line.
 */
using System;
using Microsoft.Extensions.Logging;

namespace Garlelio.Shared.Logger.Formatters.Base;

public interface ILogMessageFormatter
{
    #region Methods

    string Format(string message, Exception exception, LogLevel logLevel, DateTime date);

    #endregion
}
