namespace DSAServiceCore.Controllers
{
    using System;
    using System.IO;
    using Intel.DSA.CommonCore.Interop;

    /// <summary>
    /// Runs DSAServiceHelper.exe from the service's own folder in the user's session; the
    /// helper's exit code is the command's result.
    /// </summary>
    public class ServiceHelperController
    {
        private static string HelperPath => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DSAServiceHelper.exe");

        public int StopTray() => Run("stoptray");

        public int RestartTrayLogging() => Run("restarttraylogging");

        /// <summary>
        /// Starts the update's installer through the helper; the exit code carries the
        /// installer's process id.
        /// </summary>
        public int Install(int updateId) => Run("install " + updateId);

        private static int Run(string arguments)
        {
            using (var helper = ProcessExtensions.StartProcessAsLoggedInUser(HelperPath, arguments))
            {
                helper.WaitForExit();
                return helper.ExitCode;
            }
        }
    }

    /// <summary>
    /// Static access to the service's helper, DsaApp.ServiceHelper.
    /// </summary>
    public static class ServiceHelper
    {
        public static void RestartTrayLogging() => DsaApp.ServiceHelper.RestartTrayLogging();
    }
}
