using System;
using System.IO;

namespace Intel.DSA.CommonCore
{
    /// <summary>
    /// Machine-wide folders and Windows version checks.
    /// </summary>
    public static class CommonConstants
    {
        /// <summary>
        /// The Program Files folder: the ProgramFiles environment variable when set, else the
        /// system's.
        /// </summary>
        public static string ProgramFilesDir => FolderFromEnvironment("ProgramFiles", Environment.SpecialFolder.ProgramFiles);

        internal static string ProgramDataDir => FolderFromEnvironment("ProgramData", Environment.SpecialFolder.CommonApplicationData);

        public static bool IsWin7OrOlder => IsWindows && Environment.OSVersion.Version < new Version(6, 2);

        public static bool IsWin10 => IsWindows && Environment.OSVersion.Version.Major == 10;

        private static bool IsWindows => Environment.OSVersion.Platform == PlatformID.Win32NT;

        private static string FolderFromEnvironment(string variable, Environment.SpecialFolder folder)
        {
            string value = Environment.GetEnvironmentVariable(variable);
            return string.IsNullOrEmpty(value) ? Environment.GetFolderPath(folder) : Path.GetFullPath(value);
        }
    }
}
