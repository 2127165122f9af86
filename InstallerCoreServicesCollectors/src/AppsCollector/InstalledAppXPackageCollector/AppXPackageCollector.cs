/*
 * Reports whether an AppX package is installed, and lists its details, by running PowerShell's
 * Get-AppxPackage and parsing the text it prints. Each public lookup first cuts a package family
 * name down to the part before its first underscore. The realtime check and FindPackages then
 * start a filtered Get-AppxPackage on every call, while the cached check compares against one
 * unfiltered listing held in InstalledAppCache. Both paths pass the raw output to the same parser,
 * and the public methods log failures and return false or an empty list instead of throwing.
 */
using Installer.Core.Models;
using Installer.Logging;
using Installer.SharedLogic;
using Installer.SharedLogic.GeneralHelpers.SystemHelpers;
using Installer.SharedLogic.Models;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Installer.Core.Services.Collectors.AppsCollector.InstalledAppXPackageCollector;

public class AppXPackageCollector : IAppXPackageCollector
{
    /// <summary>
    /// Only letters, digits, dots and hyphens pass, so a name placed into the PowerShell command
    /// line cannot bring quotes, spaces or separators into it.
    /// </summary>
    private static readonly Regex PackageNamePattern = new Regex(@"^[A-Za-z0-9.\-]+$", RegexOptions.CultureInvariant);

    private readonly IProcessWrappers _processWrappers;

    public AppXPackageCollector(IProcessWrappers processWrappers)
    {
        _processWrappers = processWrappers;

        // The cache gets its data from ReadInstalledAppPackagesAsync, which runs one unfiltered
        // Get-AppxPackage; IsAppInstalledFromCacheAsync awaits this instead of starting PowerShell
        // for each query.
        InstalledAppCache = new AsyncLazy<List<AppXPackageInfo>>(ReadInstalledAppPackagesAsync);
    }

    /// <summary>
    /// Gets or sets cached AppX packages installed on the system.
    /// </summary>
    public AsyncLazy<List<AppXPackageInfo>> InstalledAppCache { get; set; }

    public bool IsAppInstalledRealtime(string packageFamilyName)
    {
        try
        {
            string name = ExtractName(packageFamilyName);

            string output = GetOutputFromGetAppXPackageWithNameFilter(name);

            // Get-AppxPackage prints nothing when no package has that name, so any output at all
            // counts as installed.
            return !string.IsNullOrEmpty(output);
        }
        catch (Exception ex)
        {
            Logger.Exception(ex, "Something went wrong while checking whether the application with package family name: \"" + (packageFamilyName ?? "NULL") + "\" is installed");
        }

        return false;
    }

    public async Task<bool> IsAppInstalledFromCacheAsync(string packageFamilyName)
    {
        try
        {
            // If reading the listing failed, the cache yields null, Any then throws, and the catch
            // below turns that into false.
            List<AppXPackageInfo> installedAppXPackageInfos = await InstalledAppCache;

            string name = ExtractName(packageFamilyName);

            return installedAppXPackageInfos.Any(e => string.Equals(e.Name, name, StringComparison.OrdinalIgnoreCase));
        }
        catch (Exception ex)
        {
            Logger.Exception(ex, "Something went wrong while checking if application is installed using cache.");
        }

        return false;
    }

    public ICollection<AppXPackageInfo> FindPackages(string packageFamilyName)
    {
        try
        {
            string name = ExtractName(packageFamilyName);

            string output = GetOutputFromGetAppXPackageWithNameFilter(name);

            if (string.IsNullOrEmpty(output))
            {
                return new List<AppXPackageInfo>();
            }

            return ConvertOutputToPackageInfoList(output);
        }
        catch (Exception ex)
        {
            Logger.Exception(ex, "Something went wrong while finding packages with package family name: \"" + (packageFamilyName ?? "NULL") + "\"");
        }

        return new List<AppXPackageInfo>();
    }

    /// <summary>
    /// Each line is "Key : Value" and a blank line ends one package's block, at which point the
    /// object built so far is added and a fresh one is started.
    /// </summary>
    private List<AppXPackageInfo> ConvertOutputToPackageInfoList(string output)
    {
        var appInfoList = new List<AppXPackageInfo>();
        var appInfo = new AppXPackageInfo();

        string[] split = output.Split(Environment.NewLine, StringSplitOptions.None);
        foreach (string item in split)
        {
            if (string.IsNullOrEmpty(item))
            {
                // Leading or repeated blank lines add objects that received no values; the filter
                // at the end keeps only entries whose Name is set.
                appInfoList.Add(appInfo);
                appInfo = new AppXPackageInfo();
            }
            else
            {
                string key = item?.Split(':')?.FirstOrDefault()?.Trim() ?? string.Empty;
                // For "InstallLocation : C:\Apps\Sample" the key is "InstallLocation", and the
                // remaining pieces are joined again with ":" so the drive colon survives, giving
                // "C:\Apps\Sample".
                string value = string.Join(":", item?.Split(':')?.Skip(1))?.Trim() ?? string.Empty;

                appInfo.SetValue(key, value);
            }
        }

        return appInfoList.Where(info => info.Name != null).ToList(); // Remove empty packages from the list.
    }

    /// <summary>
    /// Keeps the text before the first underscore: "Sample.App_abc123" gives "Sample.App", and a
    /// name without underscores is returned whole. A null input returns null, which
    /// GetOutputFromGetAppXPackageWithNameFilter rejects by throwing.
    /// </summary>
    private string ExtractName(string packageFamilyName)
    {
        if (packageFamilyName == null)
        {
            return null;
        }

        string name = packageFamilyName.Split("_").FirstOrDefault();
        return name;
    }

    /// <summary>
    /// Returns the whole standard output of a hidden, profile-free PowerShell run of the filtered
    /// command. An empty or invalid name, or a process that fails to start, throws
    /// InvalidOperationException for the public callers to log.
    /// </summary>
    private string GetOutputFromGetAppXPackageWithNameFilter(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            throw new InvalidOperationException("Cannot determine whether package is installed. Problem with extracting name.");
        }

        if (!PackageNamePattern.IsMatch(name))
        {
            throw new InvalidOperationException("Cannot determine whether package is installed. Package name contains invalid characters.");
        }

        // PowerShell matches -Name without regard to case, as the cached lookup does.
        string command = "Get-AppxPackage -Name " + name;

        var processStartInfo = new ProcessStartInfo()
        {
            FileName = Constants.PowershellExeAbsolutePath,
            Arguments = "-NoProfile -ExecutionPolicy Bypass -Command \"" + command + "\"",
            RedirectStandardOutput = true,
            UseShellExecute = false,
            Verb = "runas",
            CreateNoWindow = true,
        };

        using (Process process = _processWrappers.StartProcess(processStartInfo))
        {
            if (process == null)
            {
                throw new InvalidOperationException("Cannot determine whether package is installed. Problem with running process: \"" + command + "\"");
            }

            // Standard output is read to the end before waiting, so the child cannot block on a
            // full pipe while this side waits for it to exit.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();

            return output;
        }
    }

    /// <summary>
    /// Reads every installed package once on a thread-pool thread; if anything fails, it logs the
    /// error and returns null rather than an empty list.
    /// </summary>
    private Task<List<AppXPackageInfo>> ReadInstalledAppPackagesAsync()
    {
        return Task.Run(() =>
                {
                    try
                    {
#pragma warning disable SA1125 // Use shorthand for nullable types
                var processStartInfo = new ProcessStartInfo()
                {
                    FileName = Constants.PowershellExeAbsolutePath,
                    Arguments = "get-appxpackage",
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                };
#pragma warning restore SA1125 // Use shorthand for nullable types

                        using (Process process = _processWrappers.StartProcess(processStartInfo))
                        {
                            string output = process.StandardOutput.ReadToEnd();
                            process.WaitForExit();

                            return ConvertOutputToPackageInfoList(output);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Exception(ex, "Something went wrong while reading installed applications.");
                    }

                    return null;
                }
            );
    }
}
