using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Text;
using Intel.DSA.CommonCore;
using Intel.DSA.CommonCore.Controllers.Computer;
using Intel.DSA.CommonCore.Interfaces;
using Microsoft.Win32;

namespace Intel.DSA.Service
{
    /// <summary>
    /// Removes leftover installer state of the listed bad versions of the bundle whose upgrade code
    /// is _bundleUpgradeCodeGuid. Call InstallCleanup only; the private steps depend on the lists
    /// it builds in order.
    /// </summary>
    internal class Uninstall
    {
        private readonly ILogging _logging;
        private readonly RegistryController _registry;

        /// <summary>
        /// Compared as a Guid, not as text, so casing and brace style in the registry value don't
        /// matter.
        /// </summary>
        private readonly Guid _bundleUpgradeCodeGuid =
            new Guid("e220b4db-8ae5-49e2-90ea-bf47d7e813d0");

        internal Uninstall()
        {
            _logging = Global.Logging;
            _registry = Global.Registry;
        }

        /// <summary>
        /// Never throws: any exception that escapes a step is logged and the remaining steps are
        /// skipped.
        /// </summary>
        internal void InstallCleanup()
        {
            try
            {
                var bundleCachedInstallerFilenames = new List<string>();
                var bundleProviderKeys = new List<Guid>();

                // Fills both lists in step: each match adds one cached installer path and one
                // provider key, so the lists stay equal in length.
                FindBadOldIdsaInstalls(bundleCachedInstallerFilenames, bundleProviderKeys);

                // With no bad bundle found there is nothing to clean, and
                // DeleteInstallerPackageCacheDirectories would fail on an empty list.
                if (bundleProviderKeys.Count == 0)
                {
                    return;
                }

                // Listing of each _product as it was put into "Uninstall" key (64 bit in a 64-bit environment, 32-bit in
                // a 32-bit environment).
                var productGuids = new List<Guid>();

                // Listing of each install directory that will need to be deleted to remove down-level MSI-provided
                // files.
                var packageInstallDirectories = new List<string>();
                // Must run before the Products and Uninstall deletions, because it is the only
                // source of productGuids and packageInstallDirectories.
                DeleteIdsaInstallerDependenciesRegistryKeys(bundleProviderKeys, productGuids, packageInstallDirectories);

                // Copy & convert each Guid to its packed form, the name of its Products registry key.
                var modifiedProductGuids = ConvertProductGuids(productGuids);

                // Products may be keyed at either of these. As of this writing, we see it in both in the 64-bit Windows
                // 10 setup.
                DeleteIdsaInstallerProductsRegistryKeys(modifiedProductGuids);
                // Both locations are tried; a product present in only one of them is still removed
                // from it.
                DeleteIdsaInstallerLocalSystemProductsRegistryKeys(modifiedProductGuids);

                // This is likely needed to avoid errors with the next IDSA install indicating "IDSA already installed".
                DeleteUninstallRegistryKeys(bundleProviderKeys, productGuids);

                // Deletes the bundle cache folder that holds each cached installer; the next step
                // only reads the first cache path as text, so a deletion here doesn't prevent it.
                DeleteBundlePackageCacheDirectories(bundleCachedInstallerFilenames);
                // Safe to reach only because the early return guarantees at least one cache path.
                DeleteInstallerPackageCacheDirectories(packageInstallDirectories, bundleCachedInstallerFilenames);
            }
            catch (Exception ex)
            {
                _logging.TraceError("Exception cleaning up installs", ex, GetType(), "InstallCleanup");
            }
        }

        /// <summary>
        /// Adds a bundle only when its upgrade code matches and IsBadInstall accepts BundleVersion.
        /// A malformed Guid or missing value throws and skips that product key; the scan continues.
        /// </summary>
        private void FindBadOldIdsaInstalls(List<string> bundleCachedInstallerFilenames, List<Guid> bundleProviderKeys)
        {
            using (var uninstallKey = _registry.GetRegistryKey(
                RegistryHive.LocalMachine,
                "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall",
                true, false))
            {
                foreach (var productKeyName in uninstallKey.GetSubKeyNames())
                {
                    try
                    {
                        // OpenSubKey returns null if the key vanished after GetSubKeyNames was
                        // read.
                        using (var productKey = uninstallKey.OpenSubKey(productKeyName))
                        {
                            if (productKey == null)
                            {
                                continue;
                            }

                            var upgradeCode = productKey.GetValue("BundleUpgradeCode");
                            var productUpgradeCode = upgradeCode as string;
                            if (productUpgradeCode != null)
                            {
                                if (_bundleUpgradeCodeGuid == new Guid(productUpgradeCode) &&
                                    IsBadInstall(productKey.GetValue("BundleVersion") as string))
                                {
                                    var bundleCachePath = productKey.GetValue("BundleCachePath") as string;
                                    // A null BundleCachePath gives a null entry here; later steps
                                    // catch the resulting exceptions per entry.
                                    bundleCachedInstallerFilenames.Add(bundleCachePath);
                                    var providerKey = productKey.GetValue("BundleProviderKey") as string;
                                    // new Guid(null) throws, so a bundle without BundleProviderKey
                                    // is dropped after its cache path was already added.
                                    bundleProviderKeys.Add(new Guid(providerKey));
                                }
                            }
                            else
                            {
                                // Is this value multi-string (REG_MULTI_SZ as opposed to REG_SZ)?
                                var productUpgradeCodes = upgradeCode as string[];
                                if (productUpgradeCodes != null)
                                {
                                    foreach (var code in productUpgradeCodes)
                                    {
                                        try
                                        {
                                            // Each code of a multi-string value is tried
                                            // separately; a bad entry only skips that code. A
                                            // duplicated matching code adds the same bundle twice.
                                            if (_bundleUpgradeCodeGuid == new Guid(code) &&
                                                IsBadInstall(productKey.GetValue("BundleVersion") as string))
                                            {
                                                var bundleCachePath = productKey.GetValue("BundleCachePath") as string;
                                                bundleCachedInstallerFilenames.Add(bundleCachePath);

                                                var providerKey = productKey.GetValue("BundleProviderKey") as string;
                                                bundleProviderKeys.Add(new Guid(providerKey));
                                            }
                                        }
                                        catch
                                        {
                                            // ignored
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch
                    {
                        // ignored
                    }
                }
            }
        }

        /// <summary>
        /// Scans HKCR\Installer\Dependencies. A key named by a bad bundle provider key is deleted
        /// outright; any other key is deleted only if a bad bundle is among its Dependents and its
        /// own DisplayName and Version mark a bad install.
        /// </summary>
        private void DeleteIdsaInstallerDependenciesRegistryKeys(List<Guid> bundleProviderKeys, List<Guid> productGuids,
            List<string> packageInstallDirectories)
        {
            using (var dependenciesKey = _registry.GetRegistryKey(RegistryHive.ClassesRoot,
                "Installer\\Dependencies", false, true))
            {
                foreach (var registryKeyName in dependenciesKey.GetSubKeyNames())
                {
                    // Only brace-wrapped Guid names can be provider keys; others are skipped
                    // without parsing.
                    if (!registryKeyName.StartsWith("{"))
                    {
                        continue;
                    }

                    Guid providerKey;
                    try
                    {
                        providerKey = new Guid(registryKeyName);
                    }
                    catch
                    {
                        continue;
                    }

                    // Was this key found earlier when we were uninstalling the Bundle cache package?
                    // If so, we can just delete it now.
                    if (bundleProviderKeys.Contains(providerKey))
                    {
                        _logging.TraceInformation("Deleting " + dependenciesKey.Name + "\\" + registryKeyName, GetType(),
                            "DeleteIdsaInstallerDependenciesRegistryKeys");
                        try
                        {
                            // The bundle's own dependency key needs no further checks; it was
                            // matched by provider key in FindBadOldIdsaInstalls.
                            dependenciesKey.DeleteSubKeyTree(registryKeyName);
                        }
                        catch (Exception ex)
                        {
                            _logging.TraceError("Failed to delete " + dependenciesKey.Name + "\\" + registryKeyName, ex,
                                GetType(), "DeleteIdsaInstallerDependenciesRegistryKeys");
                        }

                        continue;
                    }

                    // Open each "Dependency" key as we look for downlevel IDSA installs.
                    try
                    {
                        var foundBadInstall = false;
                        // Opened writable, though deletion goes through the parent key.
                        using (var dependencyKey = dependenciesKey.OpenSubKey(registryKeyName, true))
                        {
                            if (dependencyKey == null)
                            {
                                continue;
                            }

                            foreach (var subKeyName in dependencyKey.GetSubKeyNames())
                            {
                                // Only the "Dependents" subkey is inspected; the loop ends after
                                // it. Registry names are case-insensitive (Mono's registry returns
                                // them lower-cased).
                                if (!string.Equals(subKeyName, "Dependents", StringComparison.OrdinalIgnoreCase))
                                {
                                    continue;
                                }

                                using (var dependentsKey = dependencyKey.OpenSubKey(subKeyName))
                                {
                                    if (dependentsKey == null)
                                    {
                                        continue;
                                    }

                                    foreach (var dependentSubKeyName in dependentsKey.GetSubKeyNames())
                                    {
                                        Guid dependentProviderKey;
                                        try
                                        {
                                            dependentProviderKey = new Guid(dependentSubKeyName);
                                        }
                                        catch
                                        {
                                            continue;
                                        }

                                        if (!bundleProviderKeys.Contains(dependentProviderKey))
                                        {
                                            continue;
                                        }

                                        var displayName = dependencyKey.GetValue("DisplayName") as string;
                                        var version = dependencyKey.GetValue("Version") as string;
                                        // The name is compared literally, including the doubled
                                        // ampersand, against the stored DisplayName.
                                        if (displayName == "Intel Driver && Support Assistant" && IsBadInstall(version))
                                        {
                                            // It's easiest to make a list of modified _product GUID values here.
                                            packageInstallDirectories.Add(registryKeyName + "v" + version);
                                            // The dependency key name doubles as the MSI product
                                            // code, used later for the Products and Uninstall
                                            // keys.
                                            productGuids.Add(providerKey);
                                            foundBadInstall = true;
                                            // One matching dependent is enough; further dependents
                                            // are not checked.
                                            break;
                                        }

                                        _logging.TraceInformation("Skipping IDSA install key: DisplayName (" +
                                                                  displayName + ")/Version (" + version + ")", GetType(),
                                            "DeleteIdsaInstallerDependenciesRegistryKeys");
                                    }
                                }

                                // Don't delete the Dependency key itself if this install is not part of our bundle --
                                // it's just part of an IDSA install made by other software.
                                if (!foundBadInstall)
                                {
                                    // Keeps keys whose dependents don't include a bad bundle or
                                    // whose product isn't a bad version.
                                    break;
                                }

                                // Remove the entire Dependency key itself. The Dependents key under there must go as
                                // well.
                                _logging.TraceInformation("Deleting " + dependenciesKey.Name + "\\" + registryKeyName,
                                    GetType(), "DeleteIdsaInstallerDependenciesRegistryKeys");
                                try
                                {
                                    // Deletes the whole key including Dependents; the open handles
                                    // become stale but aren't used again before break.
                                    dependenciesKey.DeleteSubKeyTree(registryKeyName);
                                }
                                catch (Exception ex)
                                {
                                    _logging.TraceError(
                                        "Failed to delete " + dependenciesKey.Name + "\\" + registryKeyName, ex,
                                        GetType(), "DeleteIdsaInstallerDependenciesRegistryKeys");
                                }

                                break;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        _logging.TraceError("Failed to process " + dependenciesKey.Name + "\\" + registryKeyName, ex,
                            GetType(), "DeleteIdsaInstallerDependenciesRegistryKeys");
                    }
                }
            }
        }

        private void DeleteIdsaInstallerProductsRegistryKeys(List<string> modifiedProductGuids)
        {
            DeleteProductsRegistryKeys(RegistryHive.ClassesRoot, "Installer\\Products", modifiedProductGuids);
        }

        private void DeleteIdsaInstallerLocalSystemProductsRegistryKeys(List<string> modifiedProductGuids)
        {
            DeleteProductsRegistryKeys(RegistryHive.LocalMachine,
                "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Installer\\UserData\\S-1-5-18\\Products",
                modifiedProductGuids);
        }

        private void DeleteProductsRegistryKeys(RegistryHive hive, string productsKeyName,
            List<string> modifiedProductGuids)
        {
            // Product keys use the packed Guid form; registry names are case-insensitive, so
            // matching against the converted list ignores case.
            using (var productsKey = _registry.GetRegistryKey(hive, productsKeyName, false, true))
            {
                foreach (var subKeyName in productsKey.GetSubKeyNames())
                {
                    if (!modifiedProductGuids.Contains(subKeyName, StringComparer.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    _logging.TraceInformation("Deleting " + productsKey.Name + "\\" + subKeyName, GetType(),
                        "DeleteProductsRegistryKeys");
                    try
                    {
                        productsKey.DeleteSubKeyTree(subKeyName);
                    }
                    catch (Exception ex)
                    {
                        _logging.TraceError("Failed to delete " + productsKey.Name + "\\" + subKeyName, ex, GetType(),
                            "DeleteProductsRegistryKeys");
                    }
                }
            }
        }

        /// <summary>
        /// Removes ARP entries for both the bundles and their MSI products, keyed by Guid in
        /// braces, e.g. {30375e21-4c09-4217-b470-7b0d7793b73b}.
        /// </summary>
        private void DeleteUninstallRegistryKeys(List<Guid> bundleProviderKeys, List<Guid> productGuids)
        {
            // Whether in 32-bit or 64-bit, always go into the environment to which we are writing as a 64-bit app since
            // we are the installer for this product.
            var allValues = new List<Guid>(bundleProviderKeys);
            allValues.AddRange(productGuids);

            using (var uninstallKey = _registry.GetRegistryKey(RegistryHive.LocalMachine,
                @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall", true, true))
            {
                foreach (var registryValue in allValues)
                {
                    _logging.TraceInformation($"Deleting {uninstallKey.Name}\\{registryValue:B}", GetType(),
                        "DeleteUninstallRegistryKeys");
                    try
                    {
                        // A key that doesn't exist throws and is only logged.
                        uninstallKey.DeleteSubKeyTree($"{registryValue:B}");
                    }
                    catch (Exception ex)
                    {
                        _logging.TraceError($"Failed to delete {uninstallKey.Name}\\{registryValue:B}", ex, GetType(),
                            "DeleteUninstallRegistryKeys");
                    }
                }
            }
        }

        private void DeleteBundlePackageCacheDirectories(List<string> bundleCachedInstallerFilenames)
        {
            // Delete the Bundle cache packages, in case we were unable to run the uninstall earlier.
            foreach (var bundleCachedInstallerFilename in bundleCachedInstallerFilenames)
            {
                try
                {
                    // Path is the cached installer, so this removes the bundle cache folder that
                    // holds it with everything inside.
                    var parent = Directory.GetParent(bundleCachedInstallerFilename).FullName;
                    _logging.TraceInformation("Deleting bundle cache directory.", GetType(),
                        "DeleteBundlePackageCacheDirectories");
                    Directory.Delete(parent, true);
                }
                catch
                {
                    // ignored
                }
            }
        }

        private void DeleteInstallerPackageCacheDirectories(List<string> packageInstallDirectories,
            List<string> bundleCachedInstallerFilenames)
        {
            // Delete the actual MSI product cache.
            var info = new FileInfo(bundleCachedInstallerFilenames.First());
            // Takes the folder two levels above the first cache path; every MSI package folder is
            // looked for there, whichever bundle it came from.
            var parent = Directory.GetParent(info.Directory.FullName).FullName;
            foreach (var modifiedPackageInstallDirectory in packageInstallDirectories)
            {
                // Folder name is the product key name plus "v" and the version, e.g.
                // {30375E21-…}v19.7.30.2.
                var packageInstallDirectory = Path.Combine(parent, modifiedPackageInstallDirectory);
                _logging.TraceInformation("Deleting " + packageInstallDirectory, GetType(),
                    "DeleteInstallerPackageCacheDirectories");
                try
                {
                    Directory.Delete(packageInstallDirectory, true);
                }
                catch
                {
                    // ignored
                }
            }
        }

        /// <summary>
        /// Exact string match; any other version, or null, is not treated as bad.
        /// </summary>
        private static bool IsBadInstall(string version)
        {
            return version == "19.7.30.2" ||
                   version == "19.6.26.3" ||
                   version == "19.6.26.4";
        }

        // Copy & convert each Guid to its packed form to match the Products registry key names.
        private static List<string> ConvertProductGuids(List<Guid> productGuids)
        {
            return productGuids.Select(CreateModifiedProductGuid).ToList();
        }

        /// <summary>
        /// The packed product code: the first three groups reversed, the two characters of each
        /// of the last eight bytes swapped, no dashes, upper case; e.g.
        /// 30375e21-4c09-4217-b470-7b0d7793b73b becomes 12E5730390C471244B07B7D077397BB3.
        /// </summary>
        private static string CreateModifiedProductGuid(Guid productGuid)
        {
            // Example Guid: 30375e21-4c09-4217-b470-7b0d7793b73b
            var productGuidStrings = productGuid.ToString("D").ToUpperInvariant().Split('-');
            var sb = new StringBuilder(32);
            for (var group = 0; group < 3; group++)
            {
                sb.Append(new string(productGuidStrings[group].Reverse().ToArray()));
            }

            var lastBytes = productGuidStrings[3] + productGuidStrings[4];
            for (var i = 0; i < lastBytes.Length; i += 2)
            {
                sb.Append(lastBytes[i + 1]).Append(lastBytes[i]);
            }

            return sb.ToString();
        }
    }
}
