using System;

namespace Intel.DSA.CommonCore.Interfaces
{
    /// <summary>
    /// A log file, plus the Windows event log for what happens before the file exists.
    /// </summary>
    public interface ILogging : IDisposable
    {
        bool IsActive { get; }

        /// <summary>
        /// Opens the log in the directory; a null file name takes the logger's default name.
        /// </summary>
        void Initialize(string directory, string fileName = null, bool append = true, bool createDirectory = true);

        void TraceInformation(string message, Type type, string method);

        void TraceWarning(string message, Type type, string method);

        void TraceWarning(string message, Exception exception, Type type, string method);

        void TraceError(string message, Type type, string method);

        void TraceError(string message, Exception exception, Type type, string method);

        void TraceError(Exception exception, Type type, string method);

        void WriteErrorToEventLog(string message, Type type, string method);

        void WriteInfoToEventLog(string message, Type type, string method);
    }
}
