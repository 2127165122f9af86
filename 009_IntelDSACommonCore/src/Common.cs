using Intel.DSA.CommonCore.Controllers.Computer;
using Microsoft.Win32;
using System;

namespace Intel.DSA.CommonCore
{
    /// <summary>
    /// What every DSA program shares: its version, the installation id and the machine checks.
    /// </summary>
    public static class Common
    {
        private const int DOT_NET_48_RELEASE = 528040;

        public static Version DsaVersion { get; set; }

        public static string DsaVersionString { get; set; }

        public static string InstallationId { get; set; }

        public static bool IsProdBuild()
        {
#if DEBUG
            return false;
#else
            return true;
#endif
        }

        /// <summary>
        /// True when .NET Framework 4.8 or newer is installed.
        /// </summary>
        public static bool IsRequiredDotNetVersionInstalled()
        {
            string release = Global.Registry.GetStringValue(RegistryHive.LocalMachine, @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full", "Release");
            return int.TryParse(release, out int value) && value >= DOT_NET_48_RELEASE;
        }
    }
}
