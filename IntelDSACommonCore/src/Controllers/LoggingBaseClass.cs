using Intel.DSA.CommonCore.Interfaces;

namespace Intel.DSA.CommonCore.Controllers
{
    /// <summary>
    /// Gives a class the process's log, telemetry and localization.
    /// </summary>
    public abstract class LoggingBaseClass
    {
        protected static ILogging Logging => Computer.Global.Logging;

        protected static ITelemetry Telemetry => Computer.Global.Telemetry;

        protected static ILocalization Localization => Computer.Global.Localization;
    }
}
