using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Intel.DSA.CommonCore.Interop
{
    /// <summary>
    /// Starts programs in the logged-in user's session from the service. On Windows this goes
    /// through the console session's user token; elsewhere the program starts in the current
    /// session.
    /// </summary>
    public static class ProcessExtensions
    {
        private const uint INVALID_SESSION_ID = 0xFFFFFFFF;
        private const uint CREATE_UNICODE_ENVIRONMENT = 0x00000400;
        private const int TOKEN_PRIMARY = 1;
        private const int SECURITY_IMPERSONATION = 2;
        private const uint MAXIMUM_ALLOWED = 0x02000000;

        private static bool IsWindows => Environment.OSVersion.Platform == PlatformID.Win32NT;

        public static bool ActiveUserSessionExists()
        {
            return !IsWindows || WTSGetActiveConsoleSessionId() != INVALID_SESSION_ID;
        }

        public static Process StartProcessAsLoggedInUser(string path, string args)
        {
            if (!IsWindows)
            {
                return Process.Start(new ProcessStartInfo(path, args ?? string.Empty) { UseShellExecute = false });
            }

            IntPtr userToken = IntPtr.Zero, primaryToken = IntPtr.Zero, environment = IntPtr.Zero;
            try
            {
                if (!WTSQueryUserToken(WTSGetActiveConsoleSessionId(), out userToken) ||
                    !DuplicateTokenEx(userToken, MAXIMUM_ALLOWED, IntPtr.Zero, SECURITY_IMPERSONATION, TOKEN_PRIMARY, out primaryToken) ||
                    !CreateEnvironmentBlock(out environment, primaryToken, false))
                {
                    throw new System.ComponentModel.Win32Exception();
                }

                var startupInfo = new STARTUPINFO { cb = Marshal.SizeOf(typeof(STARTUPINFO)), lpDesktop = @"winsta0\default" };
                if (!CreateProcessAsUser(primaryToken, null, $"\"{path}\" {args}", IntPtr.Zero, IntPtr.Zero, false,
                    CREATE_UNICODE_ENVIRONMENT, environment, System.IO.Path.GetDirectoryName(path), ref startupInfo, out PROCESS_INFORMATION processInfo))
                {
                    throw new System.ComponentModel.Win32Exception();
                }

                CloseHandle(processInfo.hThread);
                CloseHandle(processInfo.hProcess);
                return Process.GetProcessById(processInfo.dwProcessId);
            }
            finally
            {
                if (environment != IntPtr.Zero) DestroyEnvironmentBlock(environment);
                if (primaryToken != IntPtr.Zero) CloseHandle(primaryToken);
                if (userToken != IntPtr.Zero) CloseHandle(userToken);
            }
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct STARTUPINFO
        {
            public int cb;
            public string lpReserved, lpDesktop, lpTitle;
            public int dwX, dwY, dwXSize, dwYSize, dwXCountChars, dwYCountChars, dwFillAttribute, dwFlags;
            public short wShowWindow, cbReserved2;
            public IntPtr lpReserved2, hStdInput, hStdOutput, hStdError;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct PROCESS_INFORMATION
        {
            public IntPtr hProcess, hThread;
            public int dwProcessId, dwThreadId;
        }

        [DllImport("kernel32.dll")]
        private static extern uint WTSGetActiveConsoleSessionId();

        [DllImport("wtsapi32.dll", SetLastError = true)]
        private static extern bool WTSQueryUserToken(uint sessionId, out IntPtr token);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool DuplicateTokenEx(IntPtr token, uint access, IntPtr attributes, int impersonationLevel, int tokenType, out IntPtr newToken);

        [DllImport("userenv.dll", SetLastError = true)]
        private static extern bool CreateEnvironmentBlock(out IntPtr environment, IntPtr token, bool inherit);

        [DllImport("userenv.dll", SetLastError = true)]
        private static extern bool DestroyEnvironmentBlock(IntPtr environment);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool CreateProcessAsUser(IntPtr token, string applicationName, string commandLine, IntPtr processAttributes,
            IntPtr threadAttributes, bool inheritHandles, uint creationFlags, IntPtr environment, string currentDirectory,
            ref STARTUPINFO startupInfo, out PROCESS_INFORMATION processInformation);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);
    }
}
