// Stand-in for the product's logging (VALNEVIK.Huxley.VersionIndependent.Utilities.Logging): a logger that writes to the trace.
using System;
using System.Diagnostics;

namespace VALNEVIK.Huxley.VersionIndependent.Utilities.Logging
{
    public enum LogLevel
    {
        Information,
        Warning,
        Error
    }

    public interface ILogger
    {
        void Information(string format, params object[] arguments);
        void Warning(string format, params object[] arguments);
        void Error(string format, params object[] arguments);
        void Error(string message, Exception exception);
        void ErrorException(string message, Exception exception);
        void InformationException(string message, Exception exception);
        void LogException(LogLevel level, string message, Exception exception);
    }

    public static class LogManager
    {
        public static ILogger GetCurrentClassLogger(Type loggerType = null)
        {
            return new TraceLogger();
        }

        private sealed class TraceLogger : ILogger
        {
            public void Information(string format, params object[] arguments)
            {
                Trace.TraceInformation(format, arguments);
            }

            public void Warning(string format, params object[] arguments)
            {
                Trace.TraceWarning(format, arguments);
            }

            public void Error(string format, params object[] arguments)
            {
                Trace.TraceError(format, arguments);
            }

            public void Error(string message, Exception exception)
            {
                LogException(LogLevel.Error, message, exception);
            }

            public void ErrorException(string message, Exception exception)
            {
                LogException(LogLevel.Error, message, exception);
            }

            public void InformationException(string message, Exception exception)
            {
                LogException(LogLevel.Information, message, exception);
            }

            public void LogException(LogLevel level, string message, Exception exception)
            {
                Trace.WriteLine(message + " " + exception, level.ToString());
            }
        }
    }
}
