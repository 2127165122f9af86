/*
 * Implements ILogging with every method empty, so code holding it can log without null checks
 * while nothing reaches a file or the event log. IsActive is always false, which lets callers tell
 * it apart from a LoggingController with an open file.
 */
using Intel.DSA.CommonCore.Interfaces;
using System;

namespace Intel.DSA.CommonCore.Controllers
{
    /// <summary>
    /// A logger that writes nothing, used when no log file can be had.
    /// </summary>
    public class NoLogging : ILogging
    {
        public bool IsActive => false;

        /// <summary>
        /// Ignores its arguments and creates no directory, so IsActive stays false even after this
        /// is called.
        /// </summary>
        public void Initialize(string directory, string fileName = null, bool append = true, bool createDirectory = true)
        {
        }

        public void TraceInformation(string message, Type type, string method)
        {
        }

        public void TraceWarning(string message, Type type, string method)
        {
        }

        public void TraceWarning(string message, Exception exception, Type type, string method)
        {
        }

        public void TraceError(string message, Type type, string method)
        {
        }

        public void TraceError(string message, Exception exception, Type type, string method)
        {
        }

        public void TraceError(Exception exception, Type type, string method)
        {
        }

        public void WriteErrorToEventLog(string message, Type type, string method)
        {
        }

        public void WriteInfoToEventLog(string message, Type type, string method)
        {
        }

        public void Dispose()
        {
        }
    }
}
