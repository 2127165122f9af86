/*
 * Turns exceptions and information objects into one-line messages prefixed with the version given
 * at construction and the calling type and method, and hands each to DcaTelemetry with the
 * matching event id.
 */
using Intel.DSA.CommonCore.Interfaces;
using Intel.DSA.CommonCore.Models.Telemetry;
using System;

namespace Intel.DSA.CommonCore.Controllers.Telemetry
{
    /// <summary>
    /// Records exceptions and information events, tagged with the program version, through the
    /// data collection agent.
    /// </summary>
    public class TelemetryController : ITelemetry
    {
        private readonly DcaTelemetry _dcaTelemetry;
        private readonly string _version;

        public TelemetryController(DcaTelemetry dcaTelemetry, string version)
        {
            _dcaTelemetry = dcaTelemetry;
            _version = version;
        }

        public void RecordException(Exception exception, Type type, bool isFatal, string method)
        {
            // A null type leaves the name before the dot empty, but exception must not be null.
            _dcaTelemetry.WriteEvent($"{_version} {type?.Name}.{method} fatal={isFatal} {exception.GetType().Name}: {exception.Message}", TelemetryEventIds.Exception);
        }

        public void RecordInfo(object info, Type type, bool isFatal, string method)
        {
            // Only the info object's type name is recorded, not its contents.
            _dcaTelemetry.WriteEvent($"{_version} {type?.Name}.{method} fatal={isFatal} {info.GetType().Name}", TelemetryEventIds.Information);
        }
    }
}
