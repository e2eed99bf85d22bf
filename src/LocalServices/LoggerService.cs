/*
 * Wraps an NLog logger behind ILoggerService. Debug, Info and Error calls become LogEventInfo
 * objects whose message is a format string filled from the supplied arguments. Passing
 * typeof(LoggerService) as the wrapper type lets NLog report the caller's location instead of this
 * class.
 */
using System;
using NLog;

namespace TabletDirector.LocalServices
{
    public class LoggerService : ILoggerService
    {
        private Logger _logger;

        public LoggerService()
        {
            // The logger is named after the class that calls GetCurrentClassLogger, which here is
            // LoggerService itself.
            this._logger = LogManager.GetCurrentClassLogger();
        }

        public LoggerService(string currentClassName)
        {
            this._logger = LogManager.GetLogger(currentClassName);
        }

        public void Debug(string message, params object[] args)
        {
            Log(LogLevel.Debug, message, args);
        }

        public void Info(string message, params object[] args)
        {
            Log(LogLevel.Info, message, args);
        }

        public void Error(string message, params object[] args)
        {
            Log(LogLevel.Error, message, args);
        }


        public void ErrorException(string message, Exception exception)
        {
            // The exception is attached to the event rather than formatted into the message, so
            // layouts can render it separately.
            var eventInfo = new LogEventInfo(LogLevel.Error, _logger.Name, message);
            eventInfo.Exception = exception;

            _logger.Log(typeof(LoggerService), eventInfo);

        }

        private void Log(LogLevel logLevel, string message, params object[] args)
        {
            var eventInfo = new LogEventInfo(logLevel, this._logger.Name, message);
            // Arguments are kept as parameters and applied to the message when NLog formats the
            // event.
            eventInfo.Parameters = args;

            this._logger.Log(typeof(LoggerService), eventInfo);
        }
    }
}
