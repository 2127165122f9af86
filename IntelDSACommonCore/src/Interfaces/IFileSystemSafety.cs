using Intel.DSA.CommonCore.Enums;

namespace Intel.DSA.CommonCore.Interfaces
{
    /// <summary>
    /// Creates the DSA directories and checks that directories and files are safe to use.
    /// </summary>
    public interface IFileSystemSafety
    {
        bool CreateOrVerifyDsaDirectoriesAndFiles(ISettingsRead settings);

        bool CreateOrVerifyDsaDirectoriesAndFiles(string dsaDirectory);

        bool CreateOrVerifyFallbackDsaDirectoriesAndFiles();

        PathSafetyEnum IsDirectorySafe(string directory);

        PathSafetyEnum IsFileSafe(string file);
    }
}
