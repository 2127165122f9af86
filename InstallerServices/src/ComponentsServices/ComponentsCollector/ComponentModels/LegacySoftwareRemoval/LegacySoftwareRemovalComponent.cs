/*
 * Models an optional installer step that removes older companion software. It is selected by
 * default, is shown or hidden according to a possibility checker, and is disabled by command-line
 * switches. InitialiseAsync sets the selection and visibility state. IsOperationExecutable repeats
 * the switch checks and the checker query. ExecuteOperationAsync runs a dedicated uninstaller for
 * one desktop application when the checker reports it installed, then removes matching AppX
 * packages and folds every recorded exit code into one component result. UI-facing properties
 * raise PropertyChanged so bound views stay in sync.
 */
using Installer.Services.ComponentsServices.ComponentsHelpers.LegacySoftwareRemovalHelpers.LegacySoftwareRemovalPossibilityChecker;
using Installer.Services.ComponentsServices.ComponentsCollector.ComponentModels.GeneralInterfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Installer.Core.Utilities.Logging;
using Installer.Core.Models.Results;
using Installer.Core.Services.Collectors.AppsCollector.InstalledAppsCollector;
using Installer.Core.Services.CommandLineArgsParser;
using Installer.Services.ApplicationServices.SpecialModeServices.Modes.UninstallerMode.Helpers.ComponentsUninstaller;
using Installer.Core.Services.Collectors.AppsCollector.InstalledAppXPackageCollector;
using Installer.Services.ComponentsServices.ComponentsHelpers.IgccNextComponentHelpers.IgccNextUninstaller;

namespace Installer.Services.ComponentsServices.ComponentsCollector.ComponentModels.LegacySoftwareRemoval
{
    public class LegacySoftwareRemovalComponent : ILegacySoftwareRemovalComponent
    {
        private readonly ILegacySoftwareRemovalPossibilityChecker _legacySoftwareRemovalPossibilityChecker;
        private readonly IInstalledAppsCollector _installedAppsCollector;
        private readonly IComponentsUninstaller _componentsUninstaller;
        private readonly IArgsParserService _argsParserService;
        private readonly IAppXPackageCollector _appXPackageCollector;
        private readonly IIgccNextUninstaller _igccNextUninstaller;

        private bool _isSelected;
        private bool _isSubComponent;
        private bool _isCheckboxBlocked;
        private bool _canDisplayOnUIForInstallation;
        public LegacySoftwareRemovalComponent(ILegacySoftwareRemovalPossibilityChecker legacySoftwareRemovalPossibilityChecker,
            IInstalledAppsCollector installedAppsCollector,
            IComponentsUninstaller componentsUninstaller, 
            IArgsParserService argsParserService, 
            IAppXPackageCollector appXPackageCollector, 
            IIgccNextUninstaller igccNextUninstaller)
        {
            _legacySoftwareRemovalPossibilityChecker = legacySoftwareRemovalPossibilityChecker;
            _installedAppsCollector = installedAppsCollector;
            _componentsUninstaller = componentsUninstaller;
            _argsParserService = argsParserService;
            _appXPackageCollector = appXPackageCollector;
            _igccNextUninstaller = igccNextUninstaller;

            // Selected by default; InitialiseAsync sets this to true again and clears it when
            // either disabling switch is present.
            IsSelected = true;
        }

        public IOperationResult ComponentResult { get; set; }

        
        public string GroupName => Core.Resources.Languages.Lang.InventedName_ArcSoftwareLabel;

        public string Name => Core.Resources.Languages.Lang.ComponentsList_RemoveLegacyUserInterfaces_ComponentName;

        public string Link => string.Empty;

        public string ToolTipDescription => Core.Resources.Languages.Lang.ComponentsList_RemoveLegacyUserInterfaces_TooltipDescription;

        public int? DisplaySequence => 3;

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                _isSelected = value;
                OnPropertyChanged();
            }
        }

        public bool IsCheckboxBlocked
        {
            get => _isCheckboxBlocked;
            set
            {
                _isCheckboxBlocked = value;
                OnPropertyChanged();
            }
        }

        public bool IsSubComponent
        {
            get => _isSubComponent;
            set
            {
                _isSubComponent = value;
                OnPropertyChanged();
            }
        }

        public bool CanDisplayOnUIForInstallation
        {
            get => _canDisplayOnUIForInstallation;
            set
            {
                _canDisplayOnUIForInstallation = value;
                // Passes the property name explicitly, unlike the other setters, which rely on
                // CallerMemberName; both approaches yield the same name.
                OnPropertyChanged(nameof(CanDisplayOnUIForInstallation));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Visibility depends only on the possibility checker and does not consult the command-line
        /// switches, so the entry can be shown while unselected.
        /// </summary>
        public Task<bool> CanDisplayOnUiForInstallationAsync()
        {

            return _legacySoftwareRemovalPossibilityChecker.IsPossibleAsync(this);
        }

        /// <summary>
        /// The isCleanInstall argument is not used. Either switch short-circuits to false with a
        /// warning before the checker is queried; otherwise the checker's answer is returned
        /// unchanged.
        /// </summary>
        public Task<bool> IsOperationExecutable(bool isCleanInstall)
        {
            if (_argsParserService.ParsedSwitches.SkipLegacyRemoval)
            {
                Logger.Warning($"\"{nameof(_argsParserService.ParsedSwitches.SkipLegacyRemoval)}\" parameter is set. Legacy software removal is disabled.");

                return Task.FromResult(false);
            }

            if (_argsParserService.ParsedSwitches.NoExtras)
            {
                Logger.Warning($"\"{nameof(_argsParserService.ParsedSwitches.NoExtras)}\" parameter is set. Legacy software removal is disabled.");

                return Task.FromResult(false);
            }

            return _legacySoftwareRemovalPossibilityChecker.IsPossibleAsync(this);
        }
        /// <summary>
        /// Exceptions are logged and swallowed. On failure the selection keeps whatever was last
        /// assigned, and CanDisplayOnUIForInstallation keeps its prior value, which is false if it
        /// was never set.
        /// </summary>
        public async Task InitialiseAsync()
        {
            try
            {
                IsSelected = true;

                if (_argsParserService.ParsedSwitches.SkipLegacyRemoval || _argsParserService.ParsedSwitches.NoExtras)
                {
                    IsSelected = false;
                }

                // Because of ConfigureAwait(false), the assignment below may run off the original
                // thread, so PropertyChanged can be raised on a worker thread.
                var canExecuteOperation = await CanDisplayOnUiForInstallationAsync().ConfigureAwait(false);

                CanDisplayOnUIForInstallation = canExecuteOperation;
            }
            catch (Exception ex)
            {
                Logger.Exception(ex, "Something went wrong while initializing LegacySoftwareRemovalComponent");
            }
        }

        
        public Task<ComponentOperationResult> ExecuteOperationAsync(bool isCleanInstall)
        {
            // The body runs synchronously on the thread pool, and it blocks on the checker's async
            // methods with GetAwaiter().GetResult().
            return Task.Run(() =>
            {
                try
                {
                    var exitCodes = new List<int>();

                    if (_legacySoftwareRemovalPossibilityChecker.IsArcControlInstalled())
                    {
                        var igccNextUninstallResult = _igccNextUninstaller.Uninstall("Intel® Arc™ Control");

                        // A missing exit code is recorded as -1. That value fails the final All
                        // check but is skipped when the reported positive code is chosen.
                        exitCodes.Add(igccNextUninstallResult.OperationExitCode ?? -1);
                    }

                    // One package snapshot serves both the checker queries and the name matching
                    // below, so both steps see the same listing.
                    var installedAppXPackages = _appXPackageCollector.InstalledAppXPackages;
                    var appsToUninstall = new List<string>();

                    // When the checker approves, two fixed package family names are queued.
                    if (_legacySoftwareRemovalPossibilityChecker.IsIGCCStoreConsideredToUninstallAsync(installedAppXPackages).GetAwaiter().GetResult())
                    {
                        appsToUninstall.Add("AppUp.IntelGraphicsExperience_8j3eq9eme6ctt");
                        appsToUninstall.Add("AppUp.IntelGraphicsCommandCenterBeta_8j3eq9eme6ctt");
                    }


                    if (_legacySoftwareRemovalPossibilityChecker.IsIGSStoreConsideredToUninstallAsync(installedAppXPackages).GetAwaiter().GetResult())
                    {
                        appsToUninstall.AddRange(Constants.AllArcSoftwareMSStorePackageFamilyNames);
                    }

                    // Matching on package family name is case-insensitive, and null family names
                    // never match. Names with no installed match are skipped without adding an
                    // exit code.
                    foreach (var storeApp in appsToUninstall)
                    {
                        var appPackageInfo = installedAppXPackages.FirstOrDefault(a => a.PackageFamilyName?.Equals(storeApp, StringComparison.OrdinalIgnoreCase) == true);

                        if (appPackageInfo != null)
                        {
                            exitCodes.Add(_componentsUninstaller.Uninstall(appPackageInfo));
                        }
                    }

                    // Success requires every recorded code to be 0, which includes the case of an
                    // empty list when nothing was uninstalled. Otherwise the first positive code
                    // is reported: for example, codes [0, -1, 5] report 5, while [0, -1] yields
                    // the default 0 even though the result is an error.
                    return exitCodes.All(r => r == 0)
                        ? Core.Utilities.ResultHelpers.ComponentSuccessfulResult
                        : Core.Utilities.ResultHelpers.GetComponentOperationResult(Core.Models.Enums.OperationResult.Error, exitCodes: exitCodes.FirstOrDefault(r => r > 0));
                }
                catch (Exception ex)
                {
                    Logger.Exception(ex, "Something went wrong during removal of legacy software");
                }

                // Reached only after a caught exception, so the error result carries no exit code.
                return Core.Utilities.ResultHelpers.GetComponentOperationResult(Core.Models.Enums.OperationResult.Error);
            });
        }

        /// <summary>
        /// When name is omitted, CallerMemberName fills it with the calling property's name.
        /// </summary>
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
