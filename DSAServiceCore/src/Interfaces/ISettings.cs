namespace DSAServiceCore.Interfaces
{
    using System;
    using Intel.DSA.CommonCore.Enums;

    /// <summary>
    /// Write access to the DSA settings.
    /// </summary>
    public interface ISettings
    {
        void SetDsaDirectoryFallback(bool useFallback);

        /// <summary>
        /// Throws ArgumentException when the directory is not a full path.
        /// </summary>
        void SetDsaDirectory(string dsaDirectory);

        void SetLanguageSetting(LanguageSetting languageSetting);

        void SetNumberUpdatesAvailable(int numberUpdatesAvailable);

        void SetLastScanTime(DateTime lastScanTime);
    }
}
