/*
 * Entry point that refuses to run unless the process is elevated and 64-bit. It then reads the
 * mode, an optional data URI and an optional OEM name from positional arguments, and passes the
 * last two to the chosen output class. The first argument selects verbose or json mode, compared
 * case-insensitively; anything else prints usage.
 */
using System;
using System.Security.Principal;

namespace DSAArcDetect64
{
    using DSAArcDetect64.Output;

    internal class Program
    {
        private static void Main(string[] args)
        {
            // Check for administrator context
            using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
            {
                WindowsPrincipal principal = new WindowsPrincipal(identity);
                if (!principal.IsInRole(WindowsBuiltInRole.Administrator))
                {
                    Console.WriteLine("Please run as Administrator.");
                    return;
                }
            }

            // Check for 64-bit process
            if (!Environment.Is64BitProcess)
            {
                Console.WriteLine("Not running as a 64-bit process.");
                return;
            }

            // Optional data URI from second argument
            Uri dataUri = null;

            if (args != null && args.Length > 1)
            {
                try {
                    // An invalid URI is reported but not fatal: dataUri stays null and the run
                    // continues, so configuration comes from the local file.
                    dataUri = new Uri(args[1]);
                }
                catch
                {
                   Console.WriteLine(args[1] + " is not a valid URI.");
                }
            }

            // Optional OEM name from third argument
            string oemName = null;

            if (args != null && args.Length > 2)
            {
                // The OEM name is read only by position, so supplying it needs something in the
                // URI position. For example, "json bad OEMNAME" still sets the OEM after reporting
                // that "bad" is not a valid URI.
                oemName = args[2];
            }

            if (args != null && args.Length > 0 && string.Compare(args[0], "verbose", true) == 0)
            {
                VerboseOutput verboseOutput = new VerboseOutput(dataUri, oemName);

                verboseOutput.RunDetection();
            }
            else if (args != null && args.Length > 0 && string.Compare(args[0], "json", true) == 0)
            {
                JsonOutput jsonOutput = new JsonOutput(dataUri, oemName);

                jsonOutput.RunDetection();
            }
            else
            {
                Console.WriteLine("Usage [verbose|json] [data uri]");
            }
        }
    }
}
