using Intel.DSA.CommonCore.Controllers;
using Intel.DSA.CommonCore.Controllers.Computer;
using System;
using System.Diagnostics;

namespace Intel.DSA.CommonCore.Helpers
{
    /// <summary>
    /// Logging that works at any stage: through Global.Logging when it is set, else to the event
    /// log source when that is set. Never throws.
    /// </summary>
    public static class CrossSolutionCommon
    {
        public static void SafeLogError(string message, Type type, string method) => SafeLog(EventLogEntryType.Error, message, null, type, method);

        public static void SafeLogError(string message, Exception exception, Type type, string method) => SafeLog(EventLogEntryType.Error, message, exception, type, method);

        public static void SafeLogError(Exception exception, Type type, string method) => SafeLog(EventLogEntryType.Error, null, exception, type, method);

        public static void SafeLogWarning(string message, Type type, string method) => SafeLog(EventLogEntryType.Warning, message, null, type, method);

        public static void SafeLogInfo(string message, Type type, string method) => SafeLog(EventLogEntryType.Information, message, null, type, method);

        private static void SafeLog(EventLogEntryType entryType, string message, Exception exception, Type type, string method)
        {
            try
            {
                var logging = Controllers.Computer.Global.Logging;
                if (logging == null)
                {
                    LoggingController.WriteToEventLog(message + (exception == null ? "" : " " + exception), entryType, type, method);
                }
                else if (entryType == EventLogEntryType.Error)
                {
                    logging.TraceError(message, exception, type, method);
                }
                else if (entryType == EventLogEntryType.Warning)
                {
                    logging.TraceWarning(message, type, method);
                }
                else
                {
                    logging.TraceInformation(message, type, method);
                }
            }
            catch
            {
            }
        }
    }
}
