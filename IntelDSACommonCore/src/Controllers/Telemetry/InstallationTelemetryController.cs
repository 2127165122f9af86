/*
 * Reads the installation id from the settings key in the local machine registry. When the id is
 * absent or empty, it creates a new Guid, stores it there and logs it, so later calls return that
 * same id.
 */
using Intel.DSA.CommonCore.Interfaces;
using Microsoft.Win32;
using System;

namespace Intel.DSA.CommonCore.Controllers.Telemetry
{
    /// <summary>
    /// The installation id: a Guid generated once and kept in the settings key.
    /// </summary>
    public class InstallationTelemetryController
    {
        private const string INSTALLATION_ID_NAME = "InstallationId";

        private readonly ILogging _logging;

        public InstallationTelemetryController(ILogging logging)
        {
            _logging = logging;
        }

        public string GetOrGenerateInstallationId()
        {
            var registry = Computer.Global.Registry;
            string id = registry.GetStringValue(RegistryHive.LocalMachine, Computer.SettingsReadController.SettingsKey, INSTALLATION_ID_NAME);
            // An empty stored value counts as missing and is replaced by a fresh Guid.
            if (string.IsNullOrEmpty(id))
            {
                id = Guid.NewGuid().ToString();
                registry.SetStringValue(RegistryHive.LocalMachine, Computer.SettingsReadController.SettingsKey, INSTALLATION_ID_NAME, id);
                _logging.TraceInformation("Generated installation id " + id, GetType(), nameof(GetOrGenerateInstallationId));
            }

            return id;
        }
    }
}
