/*
 * Lays down Windows Installer registry entries and package cache folders, then runs the service's
 * start-up maintenance and event-log telemetry directly and checks what they leave behind. Install
 * creates one bundle and its MSI product under freshly generated ids. Packed turns a product id
 * into the form the Installer Products keys use. IsInstalled and Exists read that state back.
 * xUnit builds a new instance for every test, so the constructor's setup runs before each one.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Intel.DSA.CommonCore.Controllers;
using Intel.DSA.CommonCore.Controllers.Computer;
using Intel.DSA.Service;
using Microsoft.Win32;
using Xunit;

namespace DSA.Tests
{
    /// <summary>
    /// The tasks the service queues at start, run through the methods the service calls.
    /// </summary>
    public class MaintenanceTests
    {
        /// <summary>
        /// The upgrade code the cleanup matches bundles against; one install stores it lower-cased
        /// to show that matching ignores case.
        /// </summary>
        private const string UpgradeCode = "{E220B4DB-8AE5-49E2-90EA-BF47D7E813D0}";
        private const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
        private const string SystemProductsKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products";

        /// <summary>
        /// Holds all bundle folders, named by bundle id, and all product folders, named by product
        /// id plus "v" plus version; the cleanup test lists this folder to see which bundles
        /// survived.
        /// </summary>
        private static readonly string Cache = Path.Combine(TestEnvironment.Root, "Package Cache");

        public MaintenanceTests()
        {
            TestEnvironment.Init();
            // Silences the global logger, so the maintenance code runs here without writing logs.
            Global.Logging = new NoLogging();
        }

        private static bool Exists(RegistryKey root, string key)
        {
            using (var found = root.OpenSubKey(key))
            {
                // OpenSubKey returns null for a missing key, so a non-null handle means the key
                // exists; the handle is disposed straight away.
                return found != null;
            }
        }

        /// <summary>
        /// A bundle in the Uninstall key, its bundle dependency key, and its MSI product with
        /// dependency, Products and Uninstall keys and package cache folders.
        /// </summary>
        private static (Guid Bundle, Guid Product) Install(string version, object upgradeCode, string displayName = "Intel Driver && Support Assistant")
        {
            // A bundle's Uninstall key, provider key and cache folder are all named by its id.
            Guid bundle = Guid.NewGuid(), product = Guid.NewGuid();
            // The installer file matters: the cleanup test counts the bundles that survive as
            // cache folders that still hold setup.exe.
            string installer = Path.Combine(Cache, bundle.ToString("B"), "setup.exe");
            Directory.CreateDirectory(Path.GetDirectoryName(installer));
            File.WriteAllText(installer, "");
            Directory.CreateDirectory(Path.Combine(Cache, product.ToString("B") + "v" + version));
            using (var key = Registry.LocalMachine.CreateSubKey($@"{UninstallKey}\{bundle:B}"))
            {
                // SetValue stores a string as REG_SZ and a string array as REG_MULTI_SZ, which
                // lets a test register a bundle under several upgrade codes.
                key.SetValue("BundleUpgradeCode", upgradeCode);
                key.SetValue("BundleVersion", version);
                key.SetValue("BundleCachePath", installer);
                key.SetValue("BundleProviderKey", bundle.ToString("B"));
            }

            // An empty dependency key for the bundle; only its presence is checked.
            Registry.ClassesRoot.CreateSubKey($@"Installer\Dependencies\{bundle:B}").Close();
            using (var key = Registry.ClassesRoot.CreateSubKey($@"Installer\Dependencies\{product:B}"))
            {
                // The display name is the only thing the otherDependency install changes, and that
                // install's product is expected to survive the cleanup.
                key.SetValue("DisplayName", displayName);
                key.SetValue("Version", version);
                // Registers the bundle as a dependent of the product, which ties the product's
                // dependency key to this bundle.
                key.CreateSubKey($@"Dependents\{bundle:B}").Close();
            }

            // The Products keys, both in the Installer tree and in the S-1-5-18 user data tree,
            // are named by the packed id, not the braced one.
            string packed = Packed(product);
            Registry.ClassesRoot.CreateSubKey($@"Installer\Products\{packed}").Close();
            Registry.LocalMachine.CreateSubKey($@"{SystemProductsKey}\{packed}").Close();
            Registry.LocalMachine.CreateSubKey($@"{UninstallKey}\{product:B}").Close();
            return (bundle, product);
        }

        private static string Packed(Guid product)
        {
            // The upper-case N format gives the 32 hex digits without braces or dashes.
            string text = product.ToString("N").ToUpperInvariant();
            string Reverse(string part) => new string(part.Reverse().ToArray());
            // The first three groups are reversed whole and the last 16 digits are swapped in
            // pairs: a leading "12345678" becomes "87654321", and a trailing "AB" becomes "BA".
            return Reverse(text.Substring(0, 8)) + Reverse(text.Substring(8, 4)) + Reverse(text.Substring(12, 4)) +
                string.Concat(Enumerable.Range(8, 8).Select(i => $"{text[2 * i + 1]}{text[2 * i]}"));
        }

        /// <summary>
        /// Covers the product side and the bundle's dependency key but not the bundle's Uninstall
        /// key, so callers check that key separately, as the cleanup test does for the kept bundle.
        /// </summary>
        private static bool IsInstalled((Guid Bundle, Guid Product) install, string version) =>
            Exists(Registry.ClassesRoot, $@"Installer\Dependencies\{install.Bundle:B}") &&
            Exists(Registry.ClassesRoot, $@"Installer\Dependencies\{install.Product:B}") &&
            Exists(Registry.ClassesRoot, $@"Installer\Products\{Packed(install.Product)}") &&
            Exists(Registry.LocalMachine, $@"{SystemProductsKey}\{Packed(install.Product)}") &&
            Exists(Registry.LocalMachine, $@"{UninstallKey}\{install.Product:B}") &&
            Directory.Exists(Path.Combine(Cache, install.Product.ToString("B") + "v" + version));

        [Fact]
        public void InstallCleanupRemovesExactlyTheBadBundles()
        {
            var single = Install("19.7.30.2", UpgradeCode);
            // multi lists the upgrade code second, in lower case, inside a multi-string value, so
            // matching has to search every entry and ignore case.
            var multi = Install("19.6.26.4", new[] { "{00000000-0000-0000-0000-000000000001}", UpgradeCode.ToLowerInvariant() });
            var good = Install("19.8.1.0", UpgradeCode);
            // otherProduct has a version that is removed elsewhere but a different upgrade code;
            // otherDependency has the upgrade code, but its product's dependency key carries a
            // different display name.
            var otherProduct = Install("19.6.26.3", "{00000000-0000-0000-0000-000000000002}");
            var otherDependency = Install("19.6.26.3", UpgradeCode, "Other Product");

            new Uninstall().InstallCleanup();

            // Every artifact Install created for a removed bundle must be gone, including the
            // bundle's own Uninstall key.
            foreach (var (install, version) in new[] { (single, "19.7.30.2"), (multi, "19.6.26.4") })
            {
                Assert.False(Exists(Registry.ClassesRoot, $@"Installer\Dependencies\{install.Bundle:B}"));
                Assert.False(Exists(Registry.LocalMachine, $@"{UninstallKey}\{install.Bundle:B}"));
                Assert.False(Exists(Registry.ClassesRoot, $@"Installer\Dependencies\{install.Product:B}"));
                Assert.False(Exists(Registry.ClassesRoot, $@"Installer\Products\{Packed(install.Product)}"));
                Assert.False(Exists(Registry.LocalMachine, $@"{SystemProductsKey}\{Packed(install.Product)}"));
                Assert.False(Exists(Registry.LocalMachine, $@"{UninstallKey}\{install.Product:B}"));
                Assert.False(Directory.Exists(Path.Combine(Cache, install.Product.ToString("B") + "v" + version)));
            }

            // The newer bundle keeps its product and its Uninstall entry.
            Assert.True(IsInstalled(good, "19.8.1.0") && Exists(Registry.LocalMachine, $@"{UninstallKey}\{good.Bundle:B}"));
            Assert.True(IsInstalled(otherProduct, "19.6.26.3"));
            // For otherDependency only the MSI product registration is expected to survive; its
            // bundle is missing from the list of surviving bundles checked below.
            Assert.True(Exists(Registry.ClassesRoot, $@"Installer\Products\{Packed(otherDependency.Product)}"));
            // The cache root must remain even though bundle folders were deleted from it.
            Assert.True(Directory.Exists(Cache));
            // The folders still holding setup.exe must be exactly those of good and otherProduct.
            // Product folders hold no setup.exe and are filtered out. Both sides are sorted, so
            // the enumeration order does not matter.
            Assert.Equal(new[] { good.Bundle, otherProduct.Bundle }.Select(b => b.ToString("B")).OrderBy(b => b),
                Directory.GetDirectories(Cache).Where(d => File.Exists(Path.Combine(d, "setup.exe"))).Select(Path.GetFileName).OrderBy(b => b));
        }

        [Fact]
        public void InstallEventsGoToTelemetryOnce()
        {
            // CreateEventSource fails if the source already exists, so the source is created only
            // when it is missing.
            if (!EventLog.SourceExists("DSAInstaller"))
            {
                EventLog.CreateEventSource("DSAInstaller", "Application");
            }

            // Two entries with ids 3001 and 3002; the telemetry lines are expected to read id,
            // tab, message.
            EventLog.WriteEntry("DSAInstaller", "install started", EventLogEntryType.Information, 3001);
            EventLog.WriteEntry("DSAInstaller", "install finished", EventLogEntryType.Information, 3002);
            // The method is non-public and is reached through reflection; if it were renamed,
            // GetMethod would return null and Invoke would fail.
            MethodInfo write = typeof(Service).GetMethod("WriteInstallTelemeryFromEventLog", BindingFlags.Instance | BindingFlags.NonPublic);
            string telemetryLog = Path.Combine(TestEnvironment.DsaDirectory, "ServiceLogs", "Telemetry.log");

            write.Invoke(new Service(), null);
            string[] sent = File.ReadAllLines(telemetryLog).Where(line => line.EndsWith("install started") || line.EndsWith("install finished")).ToArray();
            // The second call runs on a new Service, so whatever prevents a repeat has to outlive
            // the instance; the installEvent setting checked last must exist afterwards.
            write.Invoke(new Service(), null);

            // Only the text after the first tab is compared, which skips any prefix the log puts
            // before the id.
            Assert.Equal(new[] { "3001\tinstall started", "3002\tinstall finished" }, sent.Select(line => line.Substring(line.IndexOf('\t') + 1)));
            // The count after the second call must equal the count after the first, so each event
            // is sent only once.
            Assert.Equal(sent.Length, File.ReadAllLines(telemetryLog).Count(line => line.EndsWith("install started") || line.EndsWith("install finished")));
            Assert.NotNull(Global.Registry.GetStringValue(RegistryHive.LocalMachine, SettingsReadController.SettingsKey, "installEvent"));
        }

    }
}
