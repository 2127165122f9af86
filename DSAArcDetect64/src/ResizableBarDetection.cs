/*
 * Decides which single message, if any, the JSON output shows about resizable BAR. It loads
 * Rebar.json when constructed, enumerates devices, and branches on whether a configured Arc device
 * is present. With one, it checks the OS, the driver status and the boot mode. Without one, it
 * checks form factor, processor vendor, the 600 series and finally an OEM table keyed by chipset
 * series. A failing check sets ShowMessage and a MessageId, then stops.
 */
using DSAArcDetect64.Models;
using Intel.DSA.CommonCore.Rules.Enums;
using Intel.DSA.CommonCore.Rules.Models;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DSAArcDetect64
{
    public class ResizableBarDetection
    {
        private Config Config {get; set;}

        public ResizableBarDetection()
        {
            // Reads the local file directly, so no cached data URI configuration is consulted, and
            // a missing file throws from the constructor.
            using (FileStream stream = File.OpenRead(@".\Rebar.json"))
            {
                Config = Config.LoadFromJsonStream(stream);
            }
        }

        public void Detect(out ArcOutput output, string oemName)
        {
            output = new ArcOutput();

            AvailableDevices availableDevices = new AvailableDevices();

            availableDevices.EnumerateDevices();

            ArcDevice arcDevice = new ArcDevice(Config, availableDevices);

            // hardwareIds holds the matched configured ID strings, not full device hardware IDs.
            if (arcDevice.IsArcDevicePresent(out List<string> hardwareIds))
            {
                output.FoundDeviceIds.AddRange(hardwareIds);
                output.ArcPresent = true;

                DetectWithArc(output, availableDevices);
            }
            else
            {
                DetectWithoutArc(output, availableDevices, oemName);
            }
        }

        private void DetectWithArc(ArcOutput output, AvailableDevices availableDevices)
        {
            Os os = new Os();

            if (!os.IsCompatible())
            {
                output.ShowMessage = true;
                output.MessageId = MessageIds.Arc_OperatingSystemNotCompatible;
                return;
            }

            IntelGraphicsDriver intelGraphicsDriver = new IntelGraphicsDriver();

            // After a successful driver query only the flags decide the outcome: unsupported takes
            // precedence over not enabled, and supported plus enabled returns with no message.
            if (intelGraphicsDriver.CheckResizableBarStatus(out bool isSupported, out bool isEnabled, out int errorCode))
            {
                if (!isSupported)
                {
                    output.ShowMessage = true;
                    output.MessageId = MessageIds.Arc_GraphicsDriverNotCompatible;
                    return;
                }

                if (!isEnabled)
                {
                    output.ShowMessage = true;
                    output.MessageId = MessageIds.Arc_ResizableBarNotEnabled;
                    return;
                }

                return;
            }
            else
            {
                // Reached only when the driver query fails; boot mode then becomes the deciding
                // check.
                Firmware firmware = new Firmware();
                if (!firmware.IsRunningInUefiMode())
                {
                    output.ShowMessage = true;
                    output.MessageId = MessageIds.Arc_BiosNotInUefiMode;
                    return;
                }

            }


            output.ShowMessage = true;
            output.MessageId = MessageIds.Arc_RequiresServiceActionAllowingUpdates;
        }

        private void DetectWithoutArc(ArcOutput output, AvailableDevices availableDevices, string oemName)
        {
            FormFactor formFactor = new FormFactor();

            // Mobile systems exit with only IsMobileFormFactor set, and the processor and chipset
            // checks are skipped.
            if (formFactor.IsMobile())
            {
                output.IsMobileFormFactor = true;
                return;
            }

            Processor processor = new Processor(Config);

            bool isIntelProcessor = processor.IsIntelProcessor(out string vendor, out string brand, out int family, out int model);

            // Recorded before the check, so the output carries the vendor even when it is
            // rejected.
            output.ProcessorVendor = vendor;

            if (!isIntelProcessor)
            {
                output.ShowMessage = true;
                output.MessageId = MessageIds.NonArc_ProcessorNotCompatible;
                return;
            }

            Chipset chipset = new Chipset(Config, availableDevices);

            // The series named "600" is tested first and gets its own message. IsSupportedChipset
            // would otherwise also match it, because it lives in the same IntelChipsets list.
            if (chipset.Is12thGenChipset(out List<ChipsetDeviceConfig> matchedChipsetDevices))
            {
                output.ChipsetDevices = matchedChipsetDevices.Select(o => o.Description).ToList();

                output.ShowMessage = true;
                output.MessageId = MessageIds.NonArc_12thGenRebarAlwaysEnabled;
                return;
            }

            Config.OemCompatibilityConfig oemConfig = null;

            if (!string.IsNullOrWhiteSpace(oemName))
            {
                // OEM names compare case-insensitively. SingleOrDefault gives null when none
                // matches and throws if two entries share a name.
                oemConfig = Config.OemCompatibility.SingleOrDefault(o => string.Compare(o.Name, oemName, true) == 0);
            }

            // With no matching series this branch is skipped, and the output gets no message.
            if (chipset.IsSupportedChipset(out matchedChipsetDevices, out string chipsetSeries, out bool isDesktop))
            {
                output.ChipsetDevices = matchedChipsetDevices.Select(o => o.Description).ToList();

                if (!isDesktop)
                {
                    return;
                }

                if (oemConfig != null && !string.IsNullOrWhiteSpace(chipsetSeries))
                {
                    // Looks up the matched series in the OEM's table case-insensitively. A missing
                    // series yields null and falls through to the not-compatible message below.
                    Config.ReBarSupported? reBarSupported = oemConfig.ChipsetCompatibility.SingleOrDefault(o => string.Compare(o.Series, chipsetSeries, true) == 0)?.ReBarSupported;

                    if (reBarSupported != null)
                    {
                        switch (reBarSupported)
                        {
                            // Never sets no message here; leaving the switch reaches the
                            // not-compatible message below.
                            case Config.ReBarSupported.Never:
                                break;
                            case Config.ReBarSupported.No:
                                output.ShowMessage = true;
                                output.MessageId = MessageIds.NonArc_DesktopChipsetRebarNotSupported;
                                return;
                            case Config.ReBarSupported.Partial:
                                output.ShowMessage = true;
                                output.MessageId = MessageIds.NonArc_DesktopChipsetRebarPartiallySupported;
                                return;
                            case Config.ReBarSupported.Yes:
                                output.ShowMessage = true;
                                output.MessageId = MessageIds.NonArc_DesktopChipsetRebarSupported;
                                return;
                        }
                    }
                }

                // The outcome for desktop chipsets when no OEM name was given, the OEM is unknown,
                // the series is not in its table, or the level is Never.
                output.ShowMessage = true;
                output.MessageId = MessageIds.NonArc_ChipsetNotCompatible;
            }
        }
    }
}
