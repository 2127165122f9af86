using Intel.DSA.CommonCore.Controllers.Computer;
using Intel.DSA.CommonCore.Models.Telemetry;
using System;
using System.IO;

namespace Intel.DSA.CommonCore.Controllers.Telemetry
{
    /// <summary>
    /// Hands telemetry events to the Data Collection Agent: one line per event in Telemetry.log in
    /// the service log directory, where the agent collects them.
    /// </summary>
    public class DcaTelemetry
    {
        private static readonly object Lock = new object();

        public void WriteEvent(string message, TelemetryEventIds eventId)
        {
            string directory = new Computer.SettingsReadController().GetDsaServiceLogDirectory();
            lock (Lock)
            {
                Directory.CreateDirectory(directory);
                File.AppendAllText(Path.Combine(directory, "Telemetry.log"),
                    $"{DateTime.UtcNow:o}\t{(long)eventId}\t{message?.Replace(Environment.NewLine, " ")}{Environment.NewLine}");
            }
        }
    }
}
