using Intel.DSA.CommonCore.Interfaces;
using System;

namespace Intel.DSA.CommonCore.Global
{
    /// <summary>
    /// Static access to the process's log, Controllers.Computer.Global.Logging.
    /// </summary>
    public static class Logging
    {
        private static ILogging Log => Controllers.Computer.Global.Logging;

        public static void Initialize(string directory, string fileName = null, bool append = true, bool createDirectory = true) =>
            Log.Initialize(directory, fileName, append, createDirectory);

        public static void TraceInformation(string message, Type type, string method) => Log?.TraceInformation(message, type, method);

        public static void TraceError(string message, Type type, string method) => Log?.TraceError(message, type, method);

        public static void TraceError(string message, Exception exception, Type type, string method) => Log?.TraceError(message, exception, type, method);

        public static void TraceError(Exception exception, Type type, string method) => Log?.TraceError(exception, type, method);
    }

    /// <summary>
    /// Static access to the process's network log, Controllers.Computer.Global.NetworkLogging.
    /// </summary>
    public static class NetworkLogging
    {
        public static void Initialize(string directory, string fileName = null, bool append = true, bool createDirectory = true) =>
            Controllers.Computer.Global.NetworkLogging.Initialize(directory, fileName, append, createDirectory);
    }
}
