/*
 * Writes log lines to one file per process, and event-log entries to Global.EventLogSource.
 * Initialize opens or replaces the writer, and every write takes the same lock, so lines from
 * different threads never interleave and no write reaches a writer after Dispose. Before
 * Initialize and after Dispose, the Trace methods write nothing.
 */
using Intel.DSA.CommonCore.Controllers.Computer;
using Intel.DSA.CommonCore.Interfaces;
using System;
using System.Diagnostics;
using System.IO;

namespace Intel.DSA.CommonCore.Controllers
{
    /// <summary>
    /// Appends timestamped lines to a log file; event-log writes go to Global.EventLogSource.
    /// </summary>
    public class LoggingController : ILogging
    {
        private readonly object _lock = new object();
        private readonly string _defaultFileName;
        private StreamWriter _writer;

        public LoggingController(bool isService)
        {
            // The service and the app default to different file names, so their logs do not share
            // a file.
            _defaultFileName = isService ? "DSAService.log" : "DSA.log";
        }

        public bool IsActive => _writer != null;

        public void Initialize(string directory, string fileName = null, bool append = true, bool createDirectory = true)
        {
            if (createDirectory)
            {
                Directory.CreateDirectory(directory);
            }

            // The file is opened before the lock is taken, so if opening fails the current writer
            // stays in use. ReadWrite and Delete sharing let others read or delete the file while
            // it is open, and AutoFlush puts each line on disk at once.
            var writer = new StreamWriter(new FileStream(Path.Combine(directory, fileName ?? _defaultFileName),
                append ? FileMode.Append : FileMode.Create, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete)) { AutoFlush = true };

            lock (_lock)
            {
                // The old writer is closed only after the new one has opened, so a repeated
                // Initialize switches files with no window in which lines are lost.
                _writer?.Dispose();
                _writer = writer;
            }
        }

        public void TraceInformation(string message, Type type, string method) => Write("INFO", message, null, type, method);

        public void TraceWarning(string message, Type type, string method) => Write("WARNING", message, null, type, method);

        public void TraceWarning(string message, Exception exception, Type type, string method) => Write("WARNING", message, exception, type, method);

        public void TraceError(string message, Type type, string method) => Write("ERROR", message, null, type, method);

        public void TraceError(string message, Exception exception, Type type, string method) => Write("ERROR", message, exception, type, method);

        public void TraceError(Exception exception, Type type, string method) => Write("ERROR", null, exception, type, method);

        public void WriteErrorToEventLog(string message, Type type, string method) => WriteToEventLog(message, EventLogEntryType.Error, type, method);

        public void WriteInfoToEventLog(string message, Type type, string method) => WriteToEventLog(message, EventLogEntryType.Information, type, method);

        public void Dispose()
        {
            lock (_lock)
            {
                _writer?.Dispose();
                _writer = null;
            }
        }

        internal static string Format(string level, string message, Exception exception, Type type, string method)
        {
            // The line holds the local time with milliseconds, the level, Type.method, the
            // message, and then the exception's full text after a space. A null type leaves just
            // ".method".
            return $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {type?.Name}.{method}: {message}{(exception == null ? "" : " " + exception)}";
        }

        internal static void WriteToEventLog(string message, EventLogEntryType entryType, Type type, string method)
        {
            // Event-log writes depend only on an event source having been set, not on the log file
            // being open.
            if (Computer.Global.EventLogSource != null)
            {
                EventLog.WriteEntry(Computer.Global.EventLogSource, $"{type?.Name}.{method}: {message}", entryType);
            }
        }

        private void Write(string level, string message, Exception exception, Type type, string method)
        {
            lock (_lock)
            {
                // Null-conditional, so calls made before Initialize or after Dispose are dropped.
                _writer?.WriteLine(Format(level, message, exception, type, method));
            }
        }
    }
}
