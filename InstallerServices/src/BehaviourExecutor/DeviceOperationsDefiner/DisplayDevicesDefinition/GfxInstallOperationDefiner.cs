/*
 * Turns a set of display driver bundles into the operations an install runs, sorted by
 * ExecutionOrder. GetOrderedOperations checks that every bundle holds a DisplayInfFile and stores
 * the bundles in _driverData, which the Intel-only GraphicsDriverDataBundles view reads. Setup
 * always adds shader cache cleanup, certificate install and INF install. When at least one driver
 * is in use, it also adds registry, process and file-copy operations from parallel workers into
 * one concurrent bag. Nothing shown empties that bag, so operations added by earlier calls stay in
 * it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Installer.Core.Extensions;
using Installer.Core.Models;
using Installer.Core.Models.Enums;
using Installer.Core.Services.CommandLineArgsParser;
using Installer.Core.Services.Readers.InfFilesReader.InfFileModels;
using Installer.Core.Utilities.Logging;
using Installer.Services.BehaviourExecutor.DeviceOperationsDefiner.DeviceOperationExecutor.ConditionTypes;
using Installer.Services.BehaviourExecutor.DeviceOperationsDefiner.DeviceOperationExecutor.Helpers.Registry.Entry;
using Installer.Services.BehaviourExecutor.DeviceOperationsDefiner.DeviceOperationExecutor.Helpers.Registry.Key;
using Installer.Services.BehaviourExecutor.DeviceOperationsDefiner.DeviceOperationExecutor.OperationGroups;
using Installer.Services.BehaviourExecutor.DeviceOperationsDefiner.DeviceOperationExecutor.OperationTypes;
using Installer.Services.BehaviourExecutor.DeviceOperationsDefiner.DeviceOperationExecutor.OperationTypes.Driver;
using Installer.Services.BehaviourExecutor.DeviceOperationsDefiner.DeviceOperationExecutor.OperationTypes.FileSystem;
using Installer.Services.BehaviourExecutor.DeviceOperationsDefiner.DeviceOperationExecutor.OperationTypes.FileSystem.File;
using Installer.Services.BehaviourExecutor.DeviceOperationsDefiner.DeviceOperationExecutor.OperationTypes.Process;
using Installer.Services.BehaviourExecutor.DeviceOperationsDefiner.DeviceOperationExecutor.OperationTypes.Registry;
using Installer.Services.BehaviourExecutor.DeviceOperationsDefiner.OperationVariableCollector;
using Path = System.IO.Path;

namespace Installer.Services.BehaviourExecutor.DeviceOperationsDefiner.DisplayDevicesDefinition
{
    /// <summary>
    /// Answers both as the graphics install definer and as a general operations definition; the
    /// group objects it builds are tagged onto operations as RelatedGroup.
    /// </summary>
    public class GfxInstallOperationDefiner : IGfxInstallOperationDefiner, IOperationsDefinition
    {
        /// <summary>
        /// A concurrent bag, because the adders run at the same time under Parallel.Invoke; the bag
        /// keeps no order, so ExecutionOrder alone decides sequence, and operations sharing a value
        /// have no fixed order among themselves.
        /// </summary>
        private readonly ConcurrentBag<DriverOperation> _operations = new();
        private readonly ICuiDriverDirectoryCollector _cuiDriverDirectoryCollector;
        private readonly ISystemVariableCollector _systemVariableCollector;
        private readonly IInstallerVariableCollector _installerVariableCollector;
        private readonly IArgsParserService _argsParserService;
        private readonly DeviceOperationExecutor.OperationGroups.Gfx _gfx;
        private readonly DeviceOperationExecutor.OperationGroups.CreateMupRegKey _groupCreateMupRegKey;
        private readonly DeviceOperationExecutor.OperationGroups.Iccs _groupIccs;
        private readonly DeviceOperationExecutor.OperationGroups.NotUwd _groupNotUwd;
        private readonly DeviceOperationExecutor.OperationGroups.CertificateGroup _groupCertificateGroup;
        /// <summary>
        /// Starts empty and is replaced on each GetOrderedOperations call;
        /// GraphicsDriverDataBundles and Setup read whatever was stored last.
        /// </summary>
        private ICollection<DriverDataBundle> _driverData = new List<DriverDataBundle>();

        public GfxInstallOperationDefiner(
            ICuiDriverDirectoryCollector cuiDriverDirectoryCollector,
            ISystemVariableCollector systemVariableCollector,
            IInstallerVariableCollector installerVariableCollector,
            IArgsParserService argsParserService)
        {
            _cuiDriverDirectoryCollector = cuiDriverDirectoryCollector;
            _systemVariableCollector = systemVariableCollector;
            _installerVariableCollector = installerVariableCollector;
            _argsParserService = argsParserService;

            // The groups are built here, so DriverPackagePath and ParsedSwitches are read once at
            // construction and must already be filled in by then.
            _groupCreateMupRegKey = new CreateMupRegKey(_installerVariableCollector.DriverPackagePath);
            _groupIccs = new Iccs(_installerVariableCollector.DriverPackagePath, _argsParserService.ParsedSwitches);
            _groupNotUwd = new NotUwd(_installerVariableCollector.DriverPackagePath);
            _gfx = new DeviceOperationExecutor.OperationGroups.Gfx(_argsParserService.ParsedSwitches);
            _groupCertificateGroup = new CertificateGroup(_argsParserService.ParsedSwitches);
        }

        public DriverOperationType DriverOperationType => DriverOperationType.Install;

        /// <summary>
        /// An empty collection passes the type check, and Setup then returns early because All is
        /// true on no items, leaving only the three base operations with empty bundle lists.
        /// </summary>
        public IEnumerable<DriverOperation> GetOrderedOperations(ICollection<DriverDataBundle> driverData)
        {
            try
            {
                // The check runs before _driverData is assigned, so a rejected collection leaves
                // the previous bundles in place.
                if (driverData.Any(d => d.InfFile is not DisplayInfFile))
                {
                    throw new InvalidOperationException("Some of drivers are not type of \"DisplayInfFile\". Definition = \"GfxInstallOperationDefiner\".");
                }

                _driverData = driverData;

                // The legacy flag is taken from Intel bundles only; a legacy INF from another
                // manufacturer does not turn it on.
                Setup(GraphicsDriverDataBundles.Any(b => ((DisplayInfFile) b.InfFile).IsLegacyInfFile()));
                // OrderBy is deferred, so sorting happens when the caller enumerates, over the
                // bag's contents at that moment and outside this try block.
                return _operations.OrderBy(operation => operation.ExecutionOrder);
            }
            catch (Exception exception)
            {
                // Every failure, including the type check above, is logged and passed on, so
                // callers cannot mistake a failure for a run with nothing to do.
                Logger.Exception(exception, "Something went wrong while getting gfx install operations.");
                throw;
            }
        }

        /// <summary>
        /// Prefers the DCH directory over the DC one and is null only when neither is known.
        /// </summary>
        private string? CuiDriverDirectoryPath => _cuiDriverDirectoryCollector.CuiDchDriverDirectoryPath
                                                  ?? _cuiDriverDirectoryCollector.CuiDcDriverDirectoryPath;

        /// <summary>
        /// Rebuilt on every access: keeps Intel-made display INFs and sorts them by
        /// DisplayInfFile's own default comparison, returning a new list each time.
        /// </summary>
        private ICollection<DriverDataBundle> GraphicsDriverDataBundles =>
            _driverData
                .Where(d => d.InfFile is DisplayInfFile { IsIntelManufacturer: true })
                .OrderBy(d => (DisplayInfFile) d.InfFile)
                .ToList();

        private void Setup(bool addOptionalOperationsForLegacyDrivers)
        {
            AddGfxInfOperations();

            // With no driver in use only the cleanup, certificate and INF operations are produced.
            if (_driverData.All(d => !d.IsDriverInUse))
            {
                return;
            }

            // The seven adders only read shared values and add to the bag, so they need no order
            // among them; install order comes from ExecutionOrder afterwards.
            Parallel.Invoke
            (
                AddCvtReadinessCheckOperations,
                AddAudioFixKeyOperations,
                AddGfxInfRegKeyOperations,
                AddIccsOperations,
                AddIrdSdkOperations,
                AddTelemetryManifestOperations,
                AddVulkanRtOperations
            );

            if (addOptionalOperationsForLegacyDrivers)
            {
                AddOptionalGfxInfOperationsForLegacyDriver();
            }
        }

        private void AddCvtReadinessCheckOperations()
        {
            // Takes the first bundle after the sort, so the recorded version comes from the
            // lowest-ordered Intel INF; no bundle or no version means no entries.
            var gfxDriver = GraphicsDriverDataBundles.FirstOrDefault();
            var version = gfxDriver?.InfFile.Version;

            if (version == null)
            {
                return;
            }

            using var mupKey = new HKeyLocalMachineKey(@"SOFTWARE\Torritix\ManageableUpdatePackage\Intel",
                RegistryKey.RegistryView.Registry64Bit);
            var registryEntries = new []
            {
                new StringRegistryEntry( "GraphicsVersion", version.ToString()),
                new StringRegistryEntry("DisplayName" , "Graphics"),
            };

            foreach (var entry in registryEntries)
            {
                // Order -100 puts both entries ahead of every other operation defined here.
                var operation = new CreateRegistryEntryOperation(mupKey, entry)
                {
                    ExecutionOrder = -100,
                    RelatedGroup = _groupCreateMupRegKey
                };
                AddInstallationOperation(operation);
            }
        }

        private void AddAudioFixKeyOperations()
        {
            // Each view gets a create at -9 and a delete at -2, bracketing cleanup (-5),
            // certificate (-4) and INF install (-3); for example, the sequence is create -9,
            // cleanup -5, certificate -4, install -3, delete -2, so the value exists only while
            // the driver installs.
            var hklmKey = new HKeyLocalMachineKey("SOFTWARE\\Intel\\GFX\\Internal\\AudioFix",
                RegistryKey.RegistryView.Registry64Bit);
            var fixEntry = new DwordRegistryEntry("AudioSwitchUpgrade", 1);

            // In the 64-bit view the entry is also gated on a 64-bit OS, and errors are ignored so
            // a failed write does not stop the install.
            AddInstallationOperation(new CreateRegistryEntryOperation(hklmKey, fixEntry)
            {
                ExecutionOrder = -9,
                OperationOwnConditions =
                {
                    AppBooleanArgumentCondition.ArgumentDoesNotExist("NoGfxDriver", _argsParserService.ParsedSwitches),
                    OperatingSystemArchitectureCondition.Is64BitSystem()
                },
                IgnoreErrors = true
            });

            AddInstallationOperation(new DeleteRegistrySubKeyOperation(hklmKey, true)
            {
                ExecutionOrder = -2,
                OperationOwnConditions =
                {
                    AppBooleanArgumentCondition.ArgumentDoesNotExist("NoGfxDriver", _argsParserService.ParsedSwitches),
                    OperatingSystemArchitectureCondition.Is64BitSystem()
                },
                IgnoreErrors = true
            });

            // Same path in the 32-bit view, reusing fixEntry; these two operations carry only the
            // NoGfxDriver condition, not the architecture check.
            hklmKey = new HKeyLocalMachineKey("SOFTWARE\\Intel\\GFX\\Internal\\AudioFix",
                RegistryKey.RegistryView.Registry32Bit);

            AddInstallationOperation(new CreateRegistryEntryOperation(hklmKey, fixEntry)
            {
                ExecutionOrder = -9,
                OperationOwnConditions =
                {
                    AppBooleanArgumentCondition.ArgumentDoesNotExist("NoGfxDriver", _argsParserService.ParsedSwitches)
                },
                IgnoreErrors = true
            });

            AddInstallationOperation(new DeleteRegistrySubKeyOperation(hklmKey, true)
            {
                ExecutionOrder = -2,
                OperationOwnConditions =
                {
                    AppBooleanArgumentCondition.ArgumentDoesNotExist("NoGfxDriver", _argsParserService.ParsedSwitches)
                },
                IgnoreErrors = true
            });
        }

        private void AddGfxInfOperations()
        {
            // Added before the in-use check in Setup, so these three exist on every call.
            AddInstallationOperation(new ShaderCacheCleanupOperation(_gfx)
            {
                ExecutionOrder = -5
            });

            // Certificate install at -4 comes before INF install at -3, and each gets its own copy
            // of the Intel bundle list.
            AddInstallationOperation(new InstallCertificateOperation(GraphicsDriverDataBundles.ToList(), _groupCertificateGroup)
            {
                ExecutionOrder = -4
            });

            AddInstallationOperation(new InstallInfOperation(GraphicsDriverDataBundles.ToList(), _gfx)
            {
                ExecutionOrder = -3
            });
        }

        private void AddGfxInfRegKeyOperations()
        {
            // Each key gets a SystemDirectory string at order 100, after the INF install at -3.
            var keyPaths = new List<string>
            {
                "System\\CurrentControlSet\\Control\\Windows",
                "System\\CurrentControlSet\\Services\\ialm\\Device0",
                "System\\CurrentControlSet\\Services\\ialm\\Device1"
            };

            foreach (var keyPath in keyPaths)
            {
                // Default registry view, unlike the explicit 32/64-bit views used for the other
                // keys.
                using var key = new HKeyLocalMachineKey(keyPath, RegistryKey.RegistryView.Default);
                var entry = new StringRegistryEntry("SystemDirectory", _systemVariableCollector.SystemDirectoryPath);

                AddInstallationOperation(new CreateRegistryEntryOperation(key, entry)
                {
                    ExecutionOrder = 100,
                    RelatedGroup = _gfx
                });
            }
        }

        private void AddOptionalGfxInfOperationsForLegacyDriver()
        {
            // Without a CUI directory the legacy helper cannot be located, so nothing is added.
            if (CuiDriverDirectoryPath == null)
            {
                return;
            }
            
            var processPath = Path.Combine(CuiDriverDirectoryPath, "GfxUIEx.exe");

            // Runs hidden and waits for exit at -2, the same order as the AudioFix deletes, so its
            // position among them is not fixed.
            AddInstallationOperation(new RunProcessOperation(processPath)
            {
                WaitOnProcessClose = true,
                HideProcess = true,
                IgnoreErrors = true,
                ExecutionOrder = -2,
                RelatedGroup = _gfx
            });
        }

        private void AddIccsOperations()
        {
            // SetupICCS is run silently with a report written to the installer log path and the
            // installer language, at 1061, late in the install.
            var processPath = Path.Combine(_installerVariableCollector.DriverPackagePath, "ICCS\\SetupICCS.exe");

            AddInstallationOperation(new RunProcessOperation(processPath)
            {
                CommandLineArguments = $"/s /report \"{_installerVariableCollector.LogPath}\" /g {_installerVariableCollector.InstallerLanguageName}",
                WaitOnProcessClose = true,
                HideProcess = true,
                IgnoreErrors = true,
                ExecutionOrder = 1061,
                RelatedGroup = _groupIccs
            });
        }

        private void AddIrdSdkOperations()
        {
            // Copies IRDSDK.dll from the package into the installed driver directory at 1400, the
            // highest install order here; 1003 is its position on uninstall.
            var left = Path.Combine(_installerVariableCollector.DriverPackagePath, "IRDSDK\\IRDSDK.dll");
            var right = Path.Combine(_installerVariableCollector.InstalledDriverDirectoryPath, $"IRDSDK\\IRDSDK.dll");

            AddInstallationOperation(new CopyFileOverwriteOperation(left, right)
            {
                IgnoreErrors = true,
                ExecutionOrder = 1400,
                UninstallationExecutionOrder = 1003
            });
        }

        private void AddTelemetryManifestOperations()
        {
            // The three copies into Intel\Media Resource share order 1035 and uninstall order
            // 130500, so their order relative to each other is not fixed.
            var left = Path.Combine(_installerVariableCollector.DriverPackagePath, "Graphics\\media_cp.man");
            var right = Path.Combine(_systemVariableCollector.ProgramFilesDirectoryForCurrentOs, "Intel\\Media Resource\\media_cp.man");

            AddInstallationOperation(new CopyFileOverwriteOperation(left, right)
            {
                IgnoreErrors = true,
                ExecutionOrder = 1035,
                UninstallationExecutionOrder = 130500
            });

            left = Path.Combine(_installerVariableCollector.DriverPackagePath, "Graphics\\igd11dxva32.dll");
            right = Path.Combine(_systemVariableCollector.ProgramFilesDirectoryForCurrentOs, "Intel\\Media Resource\\igd11dxva32.dll");

            AddInstallationOperation(new CopyFileOverwriteOperation(left, right)
            {
                IgnoreErrors = true,
                ExecutionOrder = 1035,
                UninstallationExecutionOrder = 130500
            });

            left = Path.Combine(_installerVariableCollector.DriverPackagePath, "Graphics\\igd11dxva64.dll");
            right = Path.Combine(_systemVariableCollector.ProgramFilesDirectoryForCurrentOs, "Intel\\Media Resource\\igd11dxva64.dll");
            
            AddInstallationOperation(new CopyFileOverwriteOperation(left, right)
            {
                IgnoreErrors = true,
                ExecutionOrder = 1035,
                UninstallationExecutionOrder = 130500
            });
        }

        private void AddVulkanRtOperations()
        {
            // Only an uninstall order of -10 is set, so its install position is the
            // DriverOperation default; it silently runs the Vulkan runtime uninstaller from the
            // installed driver directory.
            var op = new RunProcessOperation(
                Path.Combine(_installerVariableCollector.InstalledDriverDirectoryPath, "uninstall\\UninstallVulkanRT.exe"))
            {
                CommandLineArguments = "/S",
                WaitOnProcessClose = true,
                IgnoreErrors = true,
                UninstallationExecutionOrder = -10,
                RelatedGroup = _groupNotUwd
            };

            AddInstallationOperation(op);
        }

        /// <summary>
        /// Single path into the bag; ConcurrentBag.Add is thread-safe, which the parallel adders in
        /// Setup rely on.
        /// </summary>
        private void AddInstallationOperation(DriverOperation operation)
        {
            _operations.Add(operation);
        }
    }
}
