/*
 * Counts the OS as compatible only when it is 64-bit and the detected version string is exactly
 * "10.0". Any other string fails, including a different format for the same version.
 */
using DSAServiceCore.Models;
using System;

namespace DSAArcDetect64.Models
{
    public class Os
    {
        public bool IsCompatible()
        {
            return Is64BitOs() && IsWin10OrLater();
        }

        protected bool Is64BitOs()
        {
            return Environment.Is64BitOperatingSystem;
        }

        protected bool IsWin10OrLater()
        {
            DetectedOperatingSystem detectedOs = new DetectedOperatingSystem();

            return detectedOs.Version == "10.0";
        }
    }
}
