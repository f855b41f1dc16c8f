// Stand-in for the product's logging (VALNEVIK.Huxley.VersionIndependent.Utilities.Logging): a logger that writes to the trace.
using System;
using System.Diagnostics;

namespace VALNEVIK.Huxley.VersionIndependent.Utilities.Logging
{
    public interface ILogger
    {
        void Warning(string format, params object[] arguments);
        void Error(string format, params object[] arguments);
        void InformationException(string message, Exception exception);
    }

    public static class LogManager
    {
        public static ILogger GetCurrentClassLogger()
        {
            return new TraceLogger();
        }

        private sealed class TraceLogger : ILogger
        {
            public void Warning(string format, params object[] arguments)
            {
                Trace.TraceWarning(format, arguments);
            }

            public void Error(string format, params object[] arguments)
            {
                Trace.TraceError(format, arguments);
            }

            public void InformationException(string message, Exception exception)
            {
                Trace.TraceInformation("{0} {1}", message, exception);
            }
        }
    }
}
