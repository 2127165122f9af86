namespace DSAServiceCore.Controllers
{
    using System.Collections.Generic;
    using System.IO;
    using System.Text.Json;
    using DSAServiceCore.Models;
    using Intel.DSA.CommonCore.Controllers.Computer;
    using Intel.DSA.CommonCore.Interfaces;

    /// <summary>
    /// The history of finished installs, kept in InstallHistory.json in the data directory.
    /// </summary>
    public class InstallHistoryController
    {
        private readonly object _lock = new object();
        private readonly ILogging _logging;
        private readonly ITelemetry _telemetry;
        private readonly ILocalization _localization;

        public InstallHistoryController(ILogging logging, ITelemetry telemetry, ILocalization localization)
        {
            _logging = logging;
            _telemetry = telemetry;
            _localization = localization;
        }

        public List<InstallHistoryEntry> Entries { get; private set; } = new List<InstallHistoryEntry>();

        private static string HistoryFile => Path.Combine(new SettingsReadController().GetDsaDataDirectory(), "InstallHistory.json");

        public void Initialize()
        {
            lock (_lock)
            {
                if (File.Exists(HistoryFile))
                {
                    Entries = JsonSerializer.Deserialize<List<InstallHistoryEntry>>(File.ReadAllText(HistoryFile));
                }

                _logging.TraceInformation($"Install history has {Entries.Count} entries", GetType(), nameof(Initialize));
            }
        }

        public void Add(InstallHistoryEntry entry)
        {
            lock (_lock)
            {
                Entries.Add(entry);
                Directory.CreateDirectory(Path.GetDirectoryName(HistoryFile));
                File.WriteAllText(HistoryFile, JsonSerializer.Serialize(Entries));
            }
        }
    }
}
