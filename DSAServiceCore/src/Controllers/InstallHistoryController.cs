/*
 * Keeps the install history as a list in memory and mirrors it to a JSON file in the DSA data
 * directory. Initialize loads the file when it exists, and each Add appends an entry and rewrites
 * the whole file. Both methods hold one lock, so an Add never interleaves with a load. The file
 * path is recomputed from the settings on every use, so a changed DSA directory takes effect at
 * the next call.
 */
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
        private List<InstallHistoryEntry> _entries = new List<InstallHistoryEntry>();

        /// <summary>
        /// Only the log is used: the history holds no localized text and reports no telemetry.
        /// </summary>
        public InstallHistoryController(ILogging logging, ITelemetry telemetry, ILocalization localization)
        {
            _logging = logging;
        }

        private static string HistoryFile => Path.Combine(new SettingsReadController().GetDsaDataDirectory(), "InstallHistory.json");

        public void Initialize()
        {
            lock (_lock)
            {
                if (File.Exists(HistoryFile))
                {
                    // Replaces the empty starting list, and a missing file leaves the history
                    // empty.
                    _entries = JsonSerializer.Deserialize<List<InstallHistoryEntry>>(File.ReadAllText(HistoryFile));
                }

                _logging.TraceInformation($"Install history has {_entries.Count} entries", GetType(), nameof(Initialize));
            }
        }

        public void Add(InstallHistoryEntry entry)
        {
            lock (_lock)
            {
                _entries.Add(entry);
                // The data directory may not exist yet when the first entry is added.
                Directory.CreateDirectory(Path.GetDirectoryName(HistoryFile));
                File.WriteAllText(HistoryFile, JsonSerializer.Serialize(_entries));
            }
        }
    }
}
