namespace DSAServiceCore.Models
{
    using System;
    using Intel.DSA.CommonCore.Controllers.Computer;
    using Microsoft.Win32;

    /// <summary>
    /// The running Windows version as "major.minor", read from the registry as Windows 10 reports
    /// it, else from the environment.
    /// </summary>
    public class DetectedOperatingSystem
    {
        private const string CURRENT_VERSION_KEY = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";

        public DetectedOperatingSystem()
        {
            string major = Global.Registry.GetStringValue(RegistryHive.LocalMachine, CURRENT_VERSION_KEY, "CurrentMajorVersionNumber");
            string minor = Global.Registry.GetStringValue(RegistryHive.LocalMachine, CURRENT_VERSION_KEY, "CurrentMinorVersionNumber");

            Version = major != null && minor != null
                ? major + "." + minor
                : Environment.OSVersion.Version.Major + "." + Environment.OSVersion.Version.Minor;
        }

        public string Version { get; }
    }
}
