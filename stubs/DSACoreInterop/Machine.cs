// Stand-in for DSACoreInterop, the maker's native device, battery, firmware, processor and
// graphics-driver interop. Every answer comes from the JSON machine description named by the
// DSA_MACHINE environment variable (see README.md); nothing here touches hardware.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace DSACoreInterop
{
    /// <summary>
    /// The machine description file: devices, battery, firmware, processor and graphics driver.
    /// </summary>
    public class Machine
    {
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };

        public List<Device> Devices { get; set; } = new List<Device>();

        public bool HasBattery { get; set; }

        public bool Uefi { get; set; }

        public uint PcieSlots { get; set; }

        public ProcessorDetails Processor { get; set; } = new ProcessorDetails();

        public BarStatus ResizableBar { get; set; } = new BarStatus();

        public static string DescriptionPath =>
            Environment.GetEnvironmentVariable("DSA_MACHINE") ?? throw new InvalidOperationException("DSA_MACHINE does not name a machine description");

        public static Machine Load()
        {
            return JsonSerializer.Deserialize<Machine>(File.ReadAllText(DescriptionPath), Options);
        }
    }

    public class Device
    {
        public string Name { get; set; }

        public string Class { get; set; }

        public string DriverVersion { get; set; }

        public List<string> HardwareIds { get; set; } = new List<string>();

        public bool IsPresent { get; set; } = true;
    }

    public class DeviceEnumerator
    {
        public List<Device> EnumerateDevices() => Machine.Load().Devices;
    }

    public class Battery
    {
        public bool DoesSystemHaveBattery() => Machine.Load().HasBattery;
    }

    public class Firmware
    {
        public bool IsRunningInUefiMode() => Machine.Load().Uefi;

        public uint GetPcieSlotCount() => Machine.Load().PcieSlots;
    }

    public class ProcessorDetails
    {
        public string Vendor { get; set; }

        public string Brand { get; set; }

        public int Family { get; set; }

        public int Model { get; set; }
    }

    public class Processor
    {
        public ProcessorDetails GetProcessorDetails() => Machine.Load().Processor;
    }

    public class BarStatus
    {
        public bool Success { get; set; }

        public bool IsResizableBarSupported { get; set; }

        public bool IsResizableBarEnabled { get; set; }

        public int ErrorCode { get; set; }
    }

    public class IntelGraphicsDriver
    {
        public BarStatus CheckResizableBarStatus() => Machine.Load().ResizableBar;
    }
}
