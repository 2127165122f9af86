namespace DSAServiceCore.Controllers.Session
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text.Json;
    using System.Threading;
    using System.Threading.Tasks;
    using DSACoreInterop;
    using DSAServiceCore.Controllers.Configuration;
    using DSAServiceCore.Interfaces;
    using DSAServiceCore.Models;
    using Intel.DSA.CommonCore.Controllers.Computer;
    using Intel.DSA.CommonCore.Interfaces;
    using Intel.DSA.CommonCore.WcfModels;
    using Intel.DSA.CrossCommonCore.Rules.Enums;

    /// <summary>
    /// The service's one session: the last scan's results and what is downloaded and installed
    /// from them.
    /// </summary>
    public partial class PersistentSession
    {
        private static readonly PersistentSession Instance = new PersistentSession();

        private readonly SemaphoreSlim _scanLock = new SemaphoreSlim(1, 1);
        private ISettings _settings;
        private ILogging _logging = new Intel.DSA.CommonCore.Controllers.NoLogging();
        private volatile ScanResults _lastResults;
        private volatile bool _firstScanCompleted;

        public static PersistentSession GetInstance() => Instance;

        /// <summary>
        /// Keeps the service's settings and log, and starts the first scan in the background.
        /// </summary>
        public Task OnStart(ISettings settings, Version currentDsaVersion, ILocalization localization, ILogging logging)
        {
            _settings = settings;
            _logging = logging;
            _logging.TraceInformation($"Session started for version {currentDsaVersion}", GetType(), nameof(OnStart));
            Task.Run(async () =>
            {
                try
                {
                    await ScanAsync();
                }
                catch (Exception e)
                {
                    _logging.TraceError("First scan failed", e, GetType(), nameof(OnStart));
                }
            });
            return Task.CompletedTask;
        }

        public void OnStop()
        {
            _logging.TraceInformation("Session stopped", GetType(), nameof(OnStop));
        }

        public bool IsFirstScanCompleted() => _firstScanCompleted;

        public bool StartBrowserOnStartup() => new SettingsReadController().GetStartBrowserOnStartup();

        /// <summary>
        /// The last scan's results; scans first when there are none yet, or when asked to.
        /// </summary>
        public async Task<ScanResults> GetResults(UserLanguage language, int sessionId, bool rescan)
        {
            return rescan || _lastResults == null ? await ScanAsync() : _lastResults;
        }

        /// <summary>
        /// Sends the event to the web UI.
        /// </summary>
        public void AddEventNotification(EventNotificationTypes notificationType)
        {
            DsaApp.WebSocketHttpListener?.SendTextAsync(JsonSerializer.Serialize(new { EventNotification = notificationType.ToString() })).Wait();
        }

        /// <summary>
        /// Downloads the data zip, matches the present devices to the catalog, keeps the results
        /// and saves the number of updates and the scan time.
        /// </summary>
        public async Task<ScanResults> ScanAsync()
        {
            await _scanLock.WaitAsync();
            try
            {
                var settingsRead = new SettingsReadController();
                Uri dataUri = settingsRead.GetDataUri();
                byte[] data = await DsaApp.Download.DownloadDataAsync(dataUri);
                var catalog = new ConfigurationDataSourceController(new ZipController(new MemoryStream(data)), dataUri).GetUpdates();
                ScanResults results = MatchDevices(new DeviceEnumerator().EnumerateDevices(), catalog, settingsRead.GetDsaDownloadDirectory());

                _lastResults = results;
                _firstScanCompleted = true;
                _settings?.SetNumberUpdatesAvailable(results.AvailableUpdates.Count);
                _settings?.SetLastScanTime(DateTime.UtcNow);
                _logging.TraceInformation($"Scan found {results.AvailableUpdates.Count} updates", GetType(), nameof(ScanAsync));
                return results;
            }
            finally
            {
                _scanLock.Release();
            }
        }

        /// <summary>
        /// Gives each present device the catalog records that name one of its hardware ids with a
        /// newer version than its driver, and groups the devices by category.
        /// </summary>
        public static ScanResults MatchDevices(IEnumerable<Device> devices, List<AvailableUpdate> catalog, string downloadDirectory)
        {
            var results = new ScanResults();
            foreach (Device device in devices.Where(d => d.IsPresent))
            {
                List<AvailableUpdate> updates = catalog
                    .Where(u => u.HardwareIds.Any(id => device.HardwareIds.Contains(id, StringComparer.OrdinalIgnoreCase)) &&
                                IsNewer(u.Version, device.DriverVersion))
                    .ToList();

                string categoryName = updates.FirstOrDefault()?.Category ?? device.Class ?? "Other";
                if (!results.DevicesAndDrivers.Categories.TryGetValue(categoryName, out Category category))
                {
                    category = new Category { Name = categoryName };
                    results.DevicesAndDrivers.Categories.Add(categoryName, category);
                }

                category.Devices.Add(new DeviceDetails
                {
                    Name = device.Name,
                    CurrentDriverVersion = device.DriverVersion,
                    UpdateIds = updates.Select(u => u.Id).ToList()
                });

                foreach (AvailableUpdate update in updates.Where(u => !results.AvailableUpdates.Contains(u)))
                {
                    update.PreviouslyDownloaded = IsDownloaded(update, downloadDirectory);
                    results.AvailableUpdates.Add(update);
                }
            }

            return results;
        }

        /// <summary>
        /// A driver with no readable version counts as older than any readable update version.
        /// </summary>
        public static bool IsNewer(string updateVersion, string driverVersion)
        {
            if (!Version.TryParse(updateVersion, out Version update))
            {
                return false;
            }

            return !Version.TryParse(driverVersion, out Version driver) || update > driver;
        }
    }
}
