// Stand-in for a driver package: "installs" by setting the driver version of the devices with the
// given hardware id in the machine description (DSA_MACHINE) that the DSACoreInterop stand-in reads.
// Usage: DriverPackage.exe <hardware id> <driver version>. Exit 0 when a device was updated, 1 when
// none has that id. It has no dependencies, so it runs from the download folder on its own.
// Mono splits a started process's arguments like a POSIX shell, which drops the backslashes of a
// hardware id (PCI\VEN_... arrives as PCIVEN_...), so ids are compared without backslashes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Web.Script.Serialization;

namespace DriverPackage
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            // An optional third argument keeps the installer running that many seconds, so an
            // install can be followed or cancelled.
            if (args.Length > 2)
            {
                Thread.Sleep(TimeSpan.FromSeconds(int.Parse(args[2])));
            }

            string path = Environment.GetEnvironmentVariable("DSA_MACHINE");
            var serializer = new JavaScriptSerializer();
            var machine = serializer.Deserialize<Dictionary<string, object>>(File.ReadAllText(path));
            string hardwareId = args[0].Replace("\\", "");
            var devices = ((ArrayList)machine["Devices"]).Cast<Dictionary<string, object>>()
                .Where(d => ((ArrayList)d["HardwareIds"]).Cast<string>().Any(id => string.Equals(id.Replace("\\", ""), hardwareId, StringComparison.OrdinalIgnoreCase)))
                .ToList();
            if (devices.Count == 0)
            {
                return 1;
            }

            devices.ForEach(d => d["DriverVersion"] = args[1]);
            File.WriteAllText(path, serializer.Serialize(machine));
            return 0;
        }
    }
}
