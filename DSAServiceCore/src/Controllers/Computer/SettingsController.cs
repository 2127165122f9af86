/*
 * Stores each setting as a string value under the settings key, using the SetString and name
 * constants inherited from SettingsReadController. Each value is written in the form that the
 * matching getter there parses back.
 */
namespace DSAServiceCore.Controllers.Computer
{
    using System;
    using System.IO;
    using DSAServiceCore.Interfaces;
    using Intel.DSA.CommonCore.Controllers.Computer;
    using Intel.DSA.CommonCore.Enums;
    using Intel.DSA.CrossCommonCore.Rules.Enums;

    /// <summary>
    /// Writes the DSA settings into the settings registry key.
    /// </summary>
    public class SettingsController : SettingsReadController, ISettings
    {
        /// <summary>
        /// Written as "True" or "False", which GetBool parses back without regard to case.
        /// </summary>
        public void SetDsaDirectoryFallback(bool useFallback) => SetString(DsaDirectoryFallbackName, useFallback.ToString());

        public void SetDsaDirectory(string dsaDirectory)
        {
            // Null, blank and relative paths such as "Intel\DSA" are refused before anything is
            // written, so GetDsaDirectoryNoFallback cannot get a relative path from this method.
            if (string.IsNullOrWhiteSpace(dsaDirectory) || !Path.IsPathRooted(dsaDirectory))
            {
                throw new ArgumentException($"'{dsaDirectory}' is not a full path", nameof(dsaDirectory));
            }

            SetString(DsaDirectoryName, dsaDirectory);
        }

        public void SetLanguageSetting(LanguageSetting languageSetting) => SetString(LanguageSettingName, languageSetting.ToString());

        public void SetNumberUpdatesAvailable(int numberUpdatesAvailable) => SetString(NumberUpdatesAvailableName, numberUpdatesAvailable.ToString());

        /// <summary>
        /// Converted to UTC and written in the round-trip "o" format. GetLastScanTime reads it with
        /// RoundtripKind, so it comes back with Kind Utc.
        /// </summary>
        public void SetLastScanTime(DateTime lastScanTime) => SetString(LastScanTimeName, lastScanTime.ToUniversalTime().ToString("o"));

        public void SetSystemDefaultLanguage(UserLanguage userLanguage) => SetString(SystemDefaultLanguageName, userLanguage.ToString());
    }
}
