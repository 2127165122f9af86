using System;

namespace Intel.DSA.CommonCore.Interfaces
{
    /// <summary>
    /// Records exceptions and information events for the data collection agent.
    /// </summary>
    public interface ITelemetry
    {
        void RecordException(Exception exception, Type type, bool isFatal, string method);

        void RecordInfo(object info, Type type, bool isFatal, string method);
    }
}
