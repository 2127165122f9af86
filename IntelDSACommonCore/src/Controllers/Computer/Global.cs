using Intel.DSA.CommonCore.Interfaces;

namespace Intel.DSA.CommonCore.Controllers.Computer
{
    /// <summary>
    /// The process-wide services every part of DSA shares.
    /// </summary>
    public static class Global
    {
        public static ILogging Logging { get; set; }

        public static ILogging NetworkLogging { get; set; }

        public static ITelemetry Telemetry { get; set; }

        public static ILocalization Localization { get; set; } = new LocalizationController();

        public static RegistryController Registry { get; set; } = new RegistryController();

        /// <summary>
        /// The event log source of this program, once it exists.
        /// </summary>
        public static string EventLogSource { get; set; }
    }
}
