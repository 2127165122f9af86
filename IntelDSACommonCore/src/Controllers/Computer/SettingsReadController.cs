/*
 * Reads every DSA setting as a string value under one HKLM key through Global.Registry and parses
 * it on the way out, so a missing or malformed value yields a default instead of an error. The DSA
 * directory drives most of the rest. GetDsaDirectory picks either the fallback or the stored
 * directory, and each sub-folder getter indexes into GetDsaSubDirectories. SettingsController
 * derives from this class and writes through SetString using the same name constants.
 */
using Intel.DSA.CommonCore.Enums;
using Intel.DSA.CommonCore.Interfaces;
using Microsoft.Win32;
using System;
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

        /// <summary>
        /// These value names under SettingsKey are shared with the writing subclass, so renaming
        /// one leaves values already stored unread.
        /// </summary>
        protected const string DsaDirectoryName = "DsaDirectory";
        protected const string DsaDirectoryFallbackName = "DsaDirectoryFallback";
        protected const string LanguageSettingName = "LanguageSetting";
        protected const string SystemDefaultLanguageName = "SystemDefaultLanguage";
        protected const string NumberUpdatesAvailableName = "NumberUpdatesAvailable";
        protected const string LastScanTimeName = "LastScanTime";
        protected const string DataUriName = "DataUri";
        protected const string StartBrowserOnStartupName = "StartBrowserOnStartup";

        private const string DefaultDataUri = "https://downloadmirror.intel.com/dsa/DsaData.zip";

        /// <summary>
        /// The default DSA directory, which is also the fallback directory.
        /// </summary>
        public static string FallbackDsaDirectory => Path.Combine(CommonConstants.ProgramDataDir, "Intel", "DSA");

        /// <summary>
        /// The data, download, service log, local log and installs log folders of a DSA directory.
        /// </summary>
        public static string[] GetDsaSubDirectories(string dsaDirectory) => new[]
        {
            Path.Combine(dsaDirectory, "Data"),
            Path.Combine(dsaDirectory, "Downloads"),
            Path.Combine(dsaDirectory, "ServiceLogs"),
            Path.Combine(dsaDirectory, "LocalLogs"),
            Path.Combine(dsaDirectory, "InstallsLogs")
        };

        public string GetDsaDirectory()
        {
            // The fallback flag takes precedence over any stored directory. The flag reads as
            // false when it is missing or is not a boolean string.
            return GetBool(DsaDirectoryFallbackName) ? FallbackDsaDirectory : GetDsaDirectoryNoFallback();
        }

        public string GetDsaDirectoryNoFallback()
        {
            string directory = GetString(DsaDirectoryName);
            // A missing or empty value gives the fallback directory, so the result is never null
            // or empty.
            return string.IsNullOrEmpty(directory) ? FallbackDsaDirectory : directory;
        }

        /// <summary>
        /// The indexes 0 to 4 depend on the order in GetDsaSubDirectories: Data, Downloads,
        /// ServiceLogs, LocalLogs, InstallsLogs.
        /// </summary>
        public string GetDsaDataDirectory() => GetDsaSubDirectories(GetDsaDirectory())[0];

        public string GetDsaDownloadDirectory() => GetDsaSubDirectories(GetDsaDirectory())[1];

        public string GetDsaServiceLogDirectory() => GetDsaSubDirectories(GetDsaDirectory())[2];

        public string GetDsaLocalLogDirectory() => GetDsaSubDirectories(GetDsaDirectory())[3];

        public string GetDsaInstallsLogDirectory() => GetDsaSubDirectories(GetDsaDirectory())[4];

        /// <summary>
        /// Where the DSA data zip (catalog and configuration) is downloaded from.
        /// </summary>
        public Uri GetDataUri() => new Uri(GetString(DataUriName) ?? DefaultDataUri);

        public bool GetStartBrowserOnStartup() => GetBool(StartBrowserOnStartupName);

        /// <summary>
        /// -1 means no count was stored or it did not parse, as with "abc". A stored "0" reads as
        /// 0, so callers can tell no updates apart from an unknown count.
        /// </summary>
        public int GetNumberUpdatesAvailable() => int.TryParse(GetString(NumberUpdatesAvailableName), out int value) ? value : -1;

        /// <summary>
        /// RoundtripKind keeps the UTC marker written by SetLastScanTime, so the result has Kind
        /// Utc. A missing or unparsable value gives null.
        /// </summary>
        public DateTime? GetLastScanTime() =>
            DateTime.TryParse(GetString(LastScanTimeName), null, System.Globalization.DateTimeStyles.RoundtripKind, out DateTime value) ? value : (DateTime?)null;

        /// <summary>
        /// A missing language setting is valid (the system default); any other value must name a
        /// LanguageSetting.
        /// </summary>
        public bool IsLanguageSettingValid()
        {
            string value = GetString(LanguageSettingName);
            // && binds tighter than ||, so null is valid on its own. IsDefined is needed because
            // Enum.TryParse also accepts plain numbers such as "999".
            return value == null || Enum.TryParse(value, out LanguageSetting setting) && Enum.IsDefined(typeof(LanguageSetting), setting);
        }

        public void LogSettings(ILogging logging)
        {
            using (RegistryKey key = Global.Registry.GetRegistryKey(RegistryHive.LocalMachine, SettingsKey, true, false))
            {
                // A null key logs nothing, because the name list is then empty.
                foreach (string name in key?.GetValueNames() ?? new string[0])
                {
                    logging.TraceInformation($"Setting {name}: {key.GetValue(name)}", GetType(), nameof(LogSettings));
                }
            }
        }

        protected string GetString(string name)
        {
            return Global.Registry.GetStringValue(RegistryHive.LocalMachine, SettingsKey, name);
        }

        protected bool GetBool(string name)
        {
            // Only a value that parses as true gives true, so a missing value, "yes" or "1" all
            // read as false.
            return bool.TryParse(GetString(name), out bool value) && value;
        }

        protected void SetString(string name, string value)
        {
            Global.Registry.SetStringValue(RegistryHive.LocalMachine, SettingsKey, name, value);
        }
    }
}
