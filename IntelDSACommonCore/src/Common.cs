using Intel.DSA.CommonCore.Controllers.Computer;
using Microsoft.Win32;
using System;
using System.IO;
using System.Linq;
using System.ServiceProcess;

namespace Intel.DSA.CommonCore
{
    /// <summary>
    /// What every DSA program shares: its version, the installation id and the machine checks.
    /// </summary>
    public static class Common
    {
        private const int DOT_NET_48_RELEASE = 528040;
        private const string DSA_FOLDER = "DSA";
        private const string SERVICES_KEY = @"SYSTEM\CurrentControlSet\Services";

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
            string release = Controllers.Computer.Global.Registry.GetStringValue(RegistryHive.LocalMachine, @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full", "Release");
            return int.TryParse(release, out int value) && value >= DOT_NET_48_RELEASE;
        }
    
        /// <summary>
        /// The full path of a DSA directory: the path itself when its last folder is DSA, else
        /// the path with a DSA folder added. Throws ArgumentException on a path that is not a
        /// full, valid path.
        /// </summary>
        public static string AddDsaToPathIfNeeded(string path)
        {
            if (string.IsNullOrWhiteSpace(path) || path.IndexOfAny(Path.GetInvalidPathChars()) >= 0 || !Path.IsPathRooted(path))
            {
                throw new ArgumentException($"'{path}' is not a valid directory", nameof(path));
            }

            string fullPath = Path.GetFullPath(path);
            string trimmed = fullPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            if (string.Equals(Path.GetFileName(trimmed), DSA_FOLDER, StringComparison.OrdinalIgnoreCase))
            {
                return trimmed.Length == 0 ? fullPath : trimmed;
            }

            return Path.Combine(fullPath, DSA_FOLDER);
        }

        /// <summary>
        /// The installed Visual C++ runtime version, or null.
        /// </summary>
        public static string GetMscvVersion()
        {
            return Controllers.Computer.Global.Registry.GetStringValue(RegistryHive.LocalMachine, @"SOFTWARE\Microsoft\VisualStudio\14.0\VC\Runtimes\x64", "Version");
        }

        /// <summary>
        /// Copies the DSA installer's log files from the temp folder into the installs log
        /// directory.
        /// </summary>
        public static void CopyInstallerLogs()
        {
            string target = new SettingsReadController().GetDsaInstallsLogDirectory();
            Directory.CreateDirectory(target);
            foreach (string log in Directory.GetFiles(Path.GetTempPath(), "DSAInstaller*.log"))
            {
                File.Copy(log, Path.Combine(target, Path.GetFileName(log)), true);
            }
        }

        /// <summary>
        /// The name of the installed service whose image is otherExe in the folder of the service
        /// named own (this program's folder when own is not installed): other when it is that
        /// service, else whichever service is; fallback when none is.
        /// </summary>
        public static string GetServiceName(string own, string other, string otherExe, string fallback)
        {
            using (RegistryKey services = Controllers.Computer.Global.Registry.GetRegistryKey(RegistryHive.LocalMachine, SERVICES_KEY, true, false))
            {
                if (services == null)
                {
                    return fallback;
                }

                string ownImage = GetImagePath(services, own);
                string folder = ownImage != null ? Path.GetDirectoryName(ownImage) : AppDomain.CurrentDomain.BaseDirectory;
                string wanted = Path.GetFullPath(Path.Combine(folder, otherExe));

                foreach (string name in new[] { other }.Concat(services.GetSubKeyNames()))
                {
                    string image = GetImagePath(services, name);
                    if (image != null && string.Equals(Path.GetFullPath(image), wanted, StringComparison.OrdinalIgnoreCase))
                    {
                        return name;
                    }
                }
            }

            return fallback;
        }

        /// <summary>
        /// Starts a Windows service; false, with the exception, when it cannot be started.
        /// </summary>
        public static bool StartService(string name, out Exception exception)
        {
            exception = null;
            try
            {
                using (var controller = new ServiceController(name))
                {
                    controller.Start();
                }

                return true;
            }
            catch (Exception e)
            {
                exception = e;
                return false;
            }
        }

        private static string GetImagePath(RegistryKey services, string name)
        {
            using (RegistryKey service = services.OpenSubKey(name))
            {
                return (service?.GetValue("ImagePath") as string)?.Trim().Trim('"');
            }
        }
    }
}
