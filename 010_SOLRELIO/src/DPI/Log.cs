using System;
using NLog;

namespace DPI
{
    /// <summary>
    /// The framework's log, written through NLog (logger "DPI").
    /// </summary>
    public static class Log
    {
        private static readonly Logger _Logger = LogManager.GetLogger("DPI");

        public static void Debug(string message)
        {
            _Logger.Debug(message);
        }

        public static void Debug(string message, Exception exception)
        {
            _Logger.Debug(exception, message);
        }

        public static void Info(string message)
        {
            _Logger.Info(message);
        }

        public static void Error(string message)
        {
            _Logger.Error(message);
        }

        public static void Error(string message, Exception exception)
        {
            _Logger.Error(exception, message);
        }

        public static void Fatal(string message)
        {
            _Logger.Fatal(message);
        }

        /// <summary>
        /// An error that the user is meant to see in the log.
        /// </summary>
        public static void WriteErrorMessage(string message)
        {
            _Logger.Error(message);
        }
    }
}
