using System;
using System.Runtime.InteropServices;

namespace Intel.DSA.CommonCore.Interop
{
    /// <summary>
    /// Directory handles that keep other writers out while files are moved in: CreateFile with
    /// backup semantics on Windows, a read-only open(2) elsewhere.
    /// </summary>
    public class Kernel32Controller
    {
        private const uint GENERIC_READ = 0x80000000;
        private const uint FILE_SHARE_READ = 0x00000001;
        private const uint OPEN_EXISTING = 3;
        private const uint FILE_FLAG_BACKUP_SEMANTICS = 0x02000000;
        private const int O_RDONLY_DIRECTORY = 0x10000;

        /// <summary>
        /// The handle, or an invalid handle (-1) on failure.
        /// </summary>
        public IntPtr GetNoWriteDirectoryHandle(string directory)
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                return CreateFile(directory, GENERIC_READ, FILE_SHARE_READ, IntPtr.Zero, OPEN_EXISTING, FILE_FLAG_BACKUP_SEMANTICS, IntPtr.Zero);
            }

            return new IntPtr(open(directory, O_RDONLY_DIRECTORY));
        }

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr CreateFile(string fileName, uint access, uint share, IntPtr security, uint creation, uint flags, IntPtr template);

        [DllImport("libc", SetLastError = true)]
        private static extern int open(string path, int flags);
    }
}
