using System.IO;

namespace Intel.DSA.CommonCore.Helpers
{
    /// <summary>
    /// Where the data collection (ICIP) program is installed.
    /// </summary>
    public static class DcaHelper
    {
        public static string DcaExecutablePath()
        {
            return Path.Combine(CommonConstants.ProgramFilesDir, "Intel", "Intel Computing Improvement Program", "ICIP.exe");
        }
    }
}
