namespace Intel.DSA.CommonCore.Interfaces
{
    /// <summary>
    /// Read access to the DSA settings.
    /// </summary>
    public interface ISettingsRead
    {
        string GetDsaDirectory();

        string GetDsaDirectoryNoFallback();

        string GetDsaDataDirectory();

        string GetDsaDownloadDirectory();

        string GetDsaServiceLogDirectory();

        string GetDsaLocalLogDirectory();

        string GetDsaInstallsLogDirectory();

        bool IsLanguageSettingValid();

        void LogSettings(ILogging logging);
    }
}
