using Intel.DSA.CommonCore.Interfaces;
using Microsoft.Win32;
using System.IO;

namespace Intel.DSA.CommonCore.Controllers.Computer
{
    /// <summary>
    /// Reads the DSA settings from the settings registry key; a missing value reads as its
    /// default.
    /// </summary>
    public class SettingsReadController : ISettingsRead
    {
        public const string SettingsKey = @"Software\Intel\Driver and Support Assistant";

        protected const string DsaDirectoryName = "DsaDirectory";
        protected const string DsaDirectoryFallbackName = "DsaDirectoryFallback";

        /// <summary>
        /// The default DSA directory, which is also the fallback directory.
        /// </summary>
        public static string FallbackDsaDirectory => Path.Combine(CommonConstants.ProgramDataDir, "Intel", "DSA");

        public string GetDsaDirectory()
        {
            return GetBool(DsaDirectoryFallbackName) ? FallbackDsaDirectory : GetDsaDirectoryNoFallback();
        }

        public string GetDsaDirectoryNoFallback()
        {
            string directory = GetString(DsaDirectoryName);
            return string.IsNullOrEmpty(directory) ? FallbackDsaDirectory : directory;
        }

        public string GetDsaDataDirectory() => Path.Combine(GetDsaDirectory(), "Data");

        public string GetDsaDownloadDirectory() => Path.Combine(GetDsaDirectory(), "Downloads");

        public string GetDsaServiceLogDirectory() => Path.Combine(GetDsaDirectory(), "ServiceLogs");

        public string GetDsaLocalLogDirectory() => Path.Combine(GetDsaDirectory(), "LocalLogs");

        public string GetDsaInstallsLogDirectory() => Path.Combine(GetDsaDirectory(), "InstallsLogs");

        protected string GetString(string name)
        {
            return Global.Registry.GetStringValue(RegistryHive.LocalMachine, SettingsKey, name);
        }

        protected bool GetBool(string name)
        {
            return bool.TryParse(GetString(name), out bool value) && value;
        }

        protected void SetString(string name, string value)
        {
            Global.Registry.SetStringValue(RegistryHive.LocalMachine, SettingsKey, name, value);
        }
    }
}
