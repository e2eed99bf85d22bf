using System;

namespace TabletDirector.LocalServices
{
    /// <summary>
    /// A generic logging interface
    /// </summary>
    public interface ILoggerService 
    {
        /// <summary>
        /// Log to Debug
        /// </summary>
        /// <param name="message"></param>
        /// <param name="args"></param>
        void Debug(string message, params object[] args);

        /// <summary>
        /// Log to Info
        /// </summary>
        /// <param name="message"></param>
        /// <param name="args"></param>
        void Info(string message, params object[] args);

        /// <summary>
        /// Log to error
        /// </summary>
        /// <param name="message"></param>
        /// <param name="args"></param>
        void Error(string message, params object[] args);

        /// <summary>
        /// Log a runtime execption error
        /// </summary>
        /// <param name="exception"></param>
        void ErrorException(string message, Exception exception);

    }
}
