namespace Intel.DSA.CommonCore.Models.Telemetry
{
    /// <summary>
    /// The event ids of telemetry records; the installer writes its own ids into the event log.
    /// </summary>
    public enum TelemetryEventIds : long
    {
        Information = 1,
        Exception = 2
    }
}
