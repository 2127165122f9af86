/*
 * Command-line helper that performs one action chosen by its first argument and reports the
 * outcome through its process exit code. Main first checks elevation, then sets up file and
 * network logging, the assembly version and telemetry, and only then dispatches. Install work may
 * relaunch the helper elevated or start an installer using details fetched from a local WCF
 * service. The tray commands call the tray process over a local named pipe. Failures are logged
 * and recorded in telemetry, and every path after logging setup leaves through Exit so the logger
 * is disposed.
 */
using Intel.DSA.CommonCore;
using Intel.DSA.CommonCore.Controllers;
using Intel.DSA.CommonCore.Controllers.Computer;
using Intel.DSA.CommonCore.Controllers.Telemetry;
using Intel.DSA.CommonCore.Helpers;
using Intel.DSA.CommonCore.Models.Telemetry;
using Intel.DSA.CommonCore.WcfModels;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Text;


namespace DSAServiceHelper
{
    /// <summary>
    /// Holds only static state: the log file names plus the shared Global logging and telemetry
    /// objects that Main configures before any command runs.
    /// </summary>
    internal class Program
    {
        /// <summary>
        /// Log file used when the helper runs without elevation; the elevated run writes to the
        /// separate admin log so the two never share a file.
        /// </summary>
        private const string SERVICE_HELPER_LOG = "ServiceHelper.log";
        private const string ADMIN_SERVICE_HELPER_LOG = "ServiceHelperAdmin.log";

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        private static int Main(string[] args)
        {
            // setup last resort exception logging
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            // Stays -1 unless a command succeeds, so every failed, unknown or malformed command
            // reports -1 to the caller.
            int exitcode = -1;
            try
            {
                // With no arguments there is no command, and logging is not set up yet, so this
                // returns directly without going through Exit.
                if (args.Length == 0)
                {
                    return exitcode;
                }

                // Elevation decides both the log file name and the install path, so it is checked
                // before logging exists; if the check throws, the process quits silently with -1.
                bool isProcessRunningAsAdmin;
                try
                {
                    isProcessRunningAsAdmin = IsProcessRunningAsAdmin();
                }
                catch
                {
                    return exitcode;
                }

                // Global.Logging must be assigned before anything below logs, because later code
                // calls it without null checks.
                Global.Logging = new LoggingController(false);

                // Production builds get a do-nothing network logger; other builds log network
                // activity through a second logging controller.
                if (Common.IsProdBuild())
                {
                    Global.NetworkLogging = new NoLogging();
                }
                else
                {
                    Global.NetworkLogging = new LoggingController(false);
                }

                string logDir = new SettingsReadController().GetDsaLocalLogDirectory();
                try
                {
                    // The two true flags are passed as-is to Initialize. If the logger ends up
                    // inactive or Initialize throws, it is swapped for NoLogging so the rest of
                    // Main can keep calling it.
                    Global.Logging.Initialize(logDir,
                        isProcessRunningAsAdmin ? ADMIN_SERVICE_HELPER_LOG : SERVICE_HELPER_LOG,
                        true, true);
                    if (!Global.Logging.IsActive)
                    {
                        Global.Logging = new NoLogging();
                    }
                }
                catch
                {
                    Global.Logging = new NoLogging();
                }

                // Since this has companion applications, this version # is what is used
                // for telemetry.
                Common.DsaVersion = Assembly.GetExecutingAssembly().GetName().Version;
                // The version string must be set before the telemetry controller below, which
                // receives it at construction.
                Common.DsaVersionString = Common.DsaVersion.ToString();

                // Must exist before the switch so the outer catch blocks can record exceptions
                // through it.
                Global.Telemetry = new TelemetryController(new DcaTelemetry(), Common.DsaVersionString);

                // Both values stay null if reflection fails, and the trace below then prints
                // placeholder text instead.
                string self = null;
                string version = null;
                try
                {
                    Assembly self_assembly = System.Reflection.Assembly.GetExecutingAssembly();
                    // CodeBase is a file URI, so it is converted to a local filesystem path for
                    // the log.
                    self = new Uri(self_assembly.CodeBase).LocalPath;
                    version = self_assembly.GetName().Version.ToString();
                }
                catch
                {
                }

                // Joins the arguments with single spaces: each one is appended with a trailing
                // space and the last space is removed, so ["install", "42"] becomes "install 42".
                // The Remove is safe because args is known to be non-empty here.
                string argsStr =
                    args
                        .Aggregate(new StringBuilder(), (sb, arg) => sb.AppendFormat("{0} ", arg),
                            sb => sb.Remove(sb.Length - 1, 1).ToString());
                Global.Logging.TraceInformation(
                    "Started " + (self ?? "(EXE not resolved)") + " (version " + (version ?? "(version not resolved)") +
                    ") with arguments: " + argsStr, typeof(Program), "Main");

                // Every command except installstartup needs the required .NET version.
                // installstartup must still run without it, and then skips only opening the web
                // page.
                if (!Common.IsRequiredDotNetVersionInstalled() && args[0] != "installstartup")
                {
                    return Exit(exitcode);
                }
                // Declared outside the switch so each tray command's finally block can still reach
                // the factory after an exception.
                ChannelFactory<DSATrayCommunicationServiceProxy.ITray> trayChannelFactory = null;
                switch (args[0])
                {
                    // Expects exactly one extra argument, an integer update id. Any other count
                    // only logs a warning and leaves the exit code at -1.
                    case "install":
                    {
                        try
                        {
                            Global.Logging.TraceInformation(
                                String.Format("Install: Process id is {0}", Process.GetCurrentProcess().Id),
                                typeof(Program), "Main");
                        }
                        catch
                        {
                        }

                        // The exit code packs two cases. Elevated relaunch gives newPid*10, so pid
                        // 5678 becomes 56780. Installing in this process gives installerPid*10+1,
                        // so 4321 becomes 43211. The caller can tell them apart by the last digit.
                        if (args.Length == 2)
                        {
                            try
                            {
                                // A non-numeric id such as "abc" falls to the else branch, which
                                // logs a parse error and keeps -1.
                                if (Int32.TryParse(args[1], out var updateId))
                                {
                                    // An elevated helper installs directly, passing the details
                                    // fetched from the service. Those details may be null if the
                                    // service call failed.
                                    if (isProcessRunningAsAdmin)
                                    {
                                        Global.Logging.TraceInformation("Install: running as admin", typeof(Program),
                                            "Main");
                                        // Already running as an administrator, so simply start the installation
                                        exitcode = new Install(Global.Logging, Global.Telemetry)
                                            .Start(updateId, GetInstallDetail(updateId));
                                        // Install.Start's return value is logged as the installer
                                        // process id. The next step appends a 1 digit to mark an
                                        // install done by this process.
                                        Global.Logging.TraceInformation(
                                            String.Format("Install: Already elevated. Installer process id is {0}",
                                                exitcode), typeof(Program), "Main");
                                        // Different meaning than we need at this point
                                        exitcode = exitcode*10 + 1;
                                    }
                                    else
                                    {
                                        // We must act so as to potentially display a confirmation dialog
                                        Global.Logging.TraceInformation("Install: not running as admin", typeof(Program),
                                            "Main");
                                        // Relaunches this executable with only the command and the
                                        // update id. An exception thrown inside, such as a refused
                                        // elevation prompt, reaches the catch below and sets -1.
                                        int? newpid = RestartAsAdmin(args[0] + " " + args[1]);
                                        // A non-null pid means an elevated copy is running and
                                        // will do the install itself; this process only reports
                                        // that pid times ten.
                                        if (newpid != null)
                                        {
                                            exitcode = newpid.Value;
                                            Global.Logging.TraceInformation(
                                                String.Format("Install: Restarted as administrator. New process id is {0}",
                                                    exitcode), typeof(Program), "Main");
                                            // If new pid
                                            exitcode = exitcode*10;
                                        }
                                        else
                                        {
                                            // With no new process to hand off to, the install runs
                                            // in this unelevated process and is encoded the same
                                            // way as the elevated direct case.
                                            Global.Logging.TraceWarning(
                                                "Install: Elevation attempt returned null. Using initial process",
                                                typeof(Program), "Main");
                                            // If we get a null pid then elevation failed. Use initial service helper process
                                            exitcode = new Install(Global.Logging, Global.Telemetry)
                                                .Start(updateId, GetInstallDetail(updateId));
                                            Global.Logging.TraceInformation(
                                                String.Format("Installer process id is {0}", exitcode), typeof(Program),
                                                "Main");
                                            // Different meaning than we need at this point
                                            exitcode = exitcode*10 + 1;
                                        }
                                    }
                                }
                                else
                                {
                                    Global.Logging.TraceError("Install: Failed to parse " + args[1], typeof(Program),
                                        "Main");
                                }
                            }
                            catch (Exception ex)
                            {
                                // Gets the process id in its own try, so a failure there cannot
                                // hide the original install error logged below.
                                string pidappend = "";
                                try
                                {
                                    pidappend = String.Format(" ({0})", Process.GetCurrentProcess().Id);
                                }
                                catch (Exception ex2)
                                {
                                    Global.Logging.TraceError("Failed to acquire process id:", ex2, typeof(Program),
                                        "Main");
                                }

                                Global.Logging.TraceError("Install: Failed for " + args[1] + pidappend + ":", ex,
                                    typeof(Program), "Main");
                                // Any exception from parsing, elevation, the service or the
                                // installer ends in -1, even if an earlier step had already set
                                // the exit code.
                                exitcode = -1;
                            }
                        }
                        else
                        {
                            Global.Logging.TraceWarning("Invalid command", typeof(Program), "Main");
                        }

                        break;
                    }

                    // Starts the tray executable from the program files path, then opens the web
                    // landing page. Exit code 0 is set even when the .NET check skips the page.
                    case "installstartup":
                    {
                        try
                        {
                            // Open DSA Tray
                            Process.Start(Path.Combine(CommonConstants.ProgramFilesDir,
                                @"Intel\Driver and Support Assistant", "DSATray.exe"));

                            // Open Web Site
                            if (Common.IsRequiredDotNetVersionInstalled())
                            {
                                Process.Start(GetDsaUrl());
                            }

                            exitcode = 0;
                        }
                        catch (Exception ex)
                        {
                            Global.Logging.TraceError("InstallStartup: Failed", ex, typeof(Program), "Main");
                        }

                        break;
                    }

                    // Asks the running tray to stop through its named-pipe endpoint. The binding
                    // uses security mode None, and the tray must be listening at this address or
                    // the call throws and -1 is kept.
                    case "stoptray":
                    {
                        try
                        {
                            var endpoint = new ServiceEndpoint(
                                ContractDescription.GetContract(typeof(DSATrayCommunicationServiceProxy.ITray)),
                                new NetNamedPipeBinding(NetNamedPipeSecurityMode.None),
                                new EndpointAddress("net.pipe://localhost/dsatray/tray"));
                            // The using block disposes the factory when the call returns normally.
                            // The finally below still runs because the variable keeps its
                            // reference.
                            using (trayChannelFactory = new ChannelFactory<DSATrayCommunicationServiceProxy.ITray>(endpoint))
                                trayChannelFactory.CreateChannel().Stop();
                            exitcode = 0;
                        }
                        catch (Exception ex)
                        {
                            Global.Logging.TraceError("Failed to stop tray", ex, typeof(Program), "Main");
                        }
                        finally
                        {
                            // Cleanup rule shared by all tray commands: a factory that is not
                            // faulted is closed, and anything that still did not reach Closed is
                            // aborted. A faulted factory is therefore only aborted.
                            if (trayChannelFactory != null)
                            {
                                if (trayChannelFactory.State != CommunicationState.Faulted)
                                {
                                    trayChannelFactory.Close();
                                }

                                if (trayChannelFactory.State != CommunicationState.Closed)
                                {
                                    trayChannelFactory.Abort();
                                }
                            }
                        }

                        break;
                    }

                    // On success the exit code is the id of the started process, not 0.
                    case "openicip":
                    {
                        try
                        {
                            exitcode = Process.Start(DcaHelper.DcaExecutablePath()).Id;
                        }
                        catch (Exception ex)
                        {
                            Global.Logging.TraceError("OpenIcip: Failed", ex, typeof(Program), "Main");
                        }

                        break;
                    }

                    // Requires a second argument naming an existing directory. A missing argument
                    // or directory throws, is logged, and keeps -1.
                    case "openfolder":
                    {
                        try
                        {
                            if (!Directory.Exists(args[1]))
                            {
                                throw new Exception("Invalid directory specified");
                            }

                            // Starting a directory path hands it to the shell, which opens it in a
                            // folder window.
                            Process.Start(args[1]);
                            exitcode = 0;
                        }
                        catch (Exception ex)
                        {
                            Global.Logging.TraceError("OpenFolder: Failed", ex, typeof(Program), "Main");
                        }

                        break;
                    }

                    // Asks the tray to show a folder picker. The nested try lets the finally clean
                    // up the factory whether or not the service notification below succeeds.
                    case "openfolderdialog":
                    {
                        try
                        {
                            try
                            {
                                var endpoint = new ServiceEndpoint(
                                    ContractDescription.GetContract(typeof(DSATrayCommunicationServiceProxy.ITray)),
                                    new NetNamedPipeBinding(NetNamedPipeSecurityMode.None),
                                    new EndpointAddress("net.pipe://localhost/dsatray/tray"));
                                using (trayChannelFactory = new ChannelFactory<DSATrayCommunicationServiceProxy.ITray>(endpoint))
                                    trayChannelFactory.CreateChannel().OpenFolderDialog();
                                exitcode = 0;
                            }
                            catch (Exception ex)
                            {
                                // When the tray cannot be reached, the service is sent an error
                                // result with a null path. Otherwise it would get no result for
                                // its folder request.
                                Global.Logging.TraceError("OpenFolderDialog failed", ex, typeof(Program), "Main");
                                // If anything in the service helper fails, the service should be informed.
                                try
                                {
                                    using (var sc = new DSACommunicationServiceProxy.DsaClient())
                                        sc.OpenFolderDialogResult(DSACommunicationServiceProxy.SelectFolderResult.ServiceHelperOpenFolderError,
                                            null);
                                }
                                catch (Exception ex2)
                                {
                                    Global.Logging.TraceError("Failed to tell service that OpenFolderDialog failed",
                                        ex2, typeof(Program), "Main");
                                }
                            }
                        }
                        finally
                        {
                            if (trayChannelFactory != null)
                            {
                                if (trayChannelFactory.State != CommunicationState.Faulted)
                                {
                                    trayChannelFactory.Close();
                                }

                                if (trayChannelFactory.State != CommunicationState.Closed)
                                {
                                    trayChannelFactory.Abort();
                                }
                            }
                        }

                        break;
                    }

                    // Same pipe call pattern as stoptray, asking the tray to restart its logging;
                    // exit code 0 on success.
                    case "restarttraylogging":
                    {
                        try
                        {
                            var endpoint = new ServiceEndpoint(
                                ContractDescription.GetContract(typeof(DSATrayCommunicationServiceProxy.ITray)),
                                new NetNamedPipeBinding(NetNamedPipeSecurityMode.None),
                                new EndpointAddress("net.pipe://localhost/dsatray/tray"));
                            using (trayChannelFactory = new ChannelFactory<DSATrayCommunicationServiceProxy.ITray>(endpoint))
                                trayChannelFactory.CreateChannel().RestartLogging();
                            exitcode = 0;
                        }
                        catch (Exception ex)
                        {
                            Global.Logging.TraceError("RestartLogging failed", ex, typeof(Program), "Main");
                        }
                        finally
                        {
                            if (trayChannelFactory != null)
                            {
                                if (trayChannelFactory.State != CommunicationState.Faulted)
                                {
                                    trayChannelFactory.Close();
                                }

                                if (trayChannelFactory.State != CommunicationState.Closed)
                                {
                                    trayChannelFactory.Abort();
                                }
                            }
                        }

                        break;
                    }

                    // The exit code is the tray's own UpdateLanguage result, so its meaning is
                    // defined by the tray rather than by this helper.
                    case "updatetraylanguage":
                    {
                        try
                        {
                            var endpoint = new ServiceEndpoint(
                                ContractDescription.GetContract(typeof(DSATrayCommunicationServiceProxy.ITray)),
                                new NetNamedPipeBinding(NetNamedPipeSecurityMode.None),
                                new EndpointAddress("net.pipe://localhost/dsatray/tray"));
                            // Initialized so it has a value if the call throws, although exitcode
                            // is only assigned after a successful call.
                            int result = 0;
                            using (trayChannelFactory = new ChannelFactory<DSATrayCommunicationServiceProxy.ITray>(endpoint))
                                result = trayChannelFactory.CreateChannel().UpdateLanguage();
                            exitcode = result;
                        }
                        catch (Exception ex)
                        {
                            Global.Logging.TraceError("UpdateLanguage failed", ex, typeof(Program), "Main");
                        }
                        finally
                        {
                            if (trayChannelFactory != null)
                            {
                                if (trayChannelFactory.State != CommunicationState.Faulted)
                                {
                                    trayChannelFactory.Close();
                                }

                                if (trayChannelFactory.State != CommunicationState.Closed)
                                {
                                    trayChannelFactory.Abort();
                                }
                            }
                        }

                        break;
                    }

                    // Unknown commands only log a warning, so the process exits with -1.
                    default:
                        Global.Logging.TraceWarning("Invalid command " + args[0], typeof(Program), "Main");
                        break;
                }

                // Logged here only when no exception escaped the switch; the catch blocks below
                // skip this trace.
                Global.Logging.TraceInformation(String.Format("Exiting with exit code {0}", exitcode), typeof(Program),
                    "Main");
            }
            catch (FileNotFoundException ex)
            {
                // The missing file's name is logged and wrapped in a dedicated exception type for
                // telemetry. The empty catch stops a logging or telemetry failure from hiding the
                // exit.
                try
                {
                    // Some parts of final result interpretation require hard data on which file failed to be found.
                    CrossSolutionCommon.SafeLogError("Unhandled FileNotFoundException, file: " + ex.FileName, ex,
                        typeof(Program), "Main");
                    Global.Telemetry.RecordException(
                        new ServiceHelperFileNotFoundException("File: " + ex.FileName),
                        typeof(Program), false, "Main");
                }
                catch
                {
                }
            }
            catch (Exception ex)
            {
                // Any other escaping exception is logged and recorded as-is, then control falls
                // through to Exit with whatever exit code was reached.
                try
                {
                    CrossSolutionCommon.SafeLogError("Unhandled exception", ex, typeof(Program), "Main");
                    Global.Telemetry.RecordException(ex, typeof(Program), false, "Main");
                }
                catch
                {
                }
            }

            // Single common exit so the logger is disposed on every path after setup.
            return Exit(exitcode);
        }

        /// <summary>
        /// Fetches the install details for an update id from the local service and copies them into
        /// the local InstallDetail model. Returns null when the service returns null or the call
        /// throws; the exception is logged and not rethrown.
        /// </summary>
        private static InstallDetail GetInstallDetail(int updateId)
        {
            try
            {
                DSACommunicationServiceProxy.InstallDetail wcfInstallDetail;
                using (var sc = new DSACommunicationServiceProxy.DsaClient())
                    wcfInstallDetail = sc.GetInstallDetail(updateId);
                // Only the eight copied fields carry over to the model; the caller passes the
                // result straight to Install.Start.
                if (wcfInstallDetail != null)
                {
                    return new InstallDetail()
                    {
                        FileHash = wcfInstallDetail.FileHash,
                        FileHashSha1 = wcfInstallDetail.FileHashSha1,
                        FileName = wcfInstallDetail.FileName,
                        FileSize = wcfInstallDetail.FileSize,
                        FileUrl = wcfInstallDetail.FileUrl,
                        FirstHardwareId = wcfInstallDetail.FirstHardwareId,
                        FromIntegrationBridge = wcfInstallDetail.FromIntegrationBridge,
                        InstallOptions = wcfInstallDetail.InstallOptions
                    };
                }
            }
            catch (Exception ex)
            {
                Global.Logging.TraceError(ex, typeof(Program), "GetInstallDetail");
            }

            return null;
        }

        /// <summary>
        /// True when the current Windows identity is in the built-in Administrators role. Main
        /// treats an exception here as fatal and exits with -1.
        /// </summary>
        private static bool IsProcessRunningAsAdmin()
        {
            var principal = new System.Security.Principal.WindowsPrincipal(System.Security.Principal.WindowsIdentity.GetCurrent());
            return principal.IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// Relaunches this executable elevated with the given arguments. Returns the new process
        /// id, or null when the shell started no process. Throws when starting fails, when the new
        /// process has already exited, or when its id is out of range.
        /// </summary>
        private static int? RestartAsAdmin(string cmdLine)
        {
            // The runas verb triggers elevation and only works with UseShellExecute set. FileName
            // is the assembly's CodeBase URI string, not a converted local path.
            var startInfo = new ProcessStartInfo()
            {
                UseShellExecute = true,
                WorkingDirectory = Environment.CurrentDirectory,
                FileName = Assembly.GetExecutingAssembly().CodeBase,
                Arguments = cmdLine,
                Verb = "runas",
            };
            Process p;
            try
            {
                // Win32 errors are rethrown after logging, so Main's install catch turns them into
                // -1.
                p = Process.Start(startInfo);
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                // Error code 1223 is logged as the user refusing the elevation prompt; other codes
                // are rethrown without a message.
                if (ex.NativeErrorCode == 1223)
                {
                    Global.Logging.TraceInformation("User refused elevation request.", typeof(Program),
                        "RestartAsAdmin");
                }

                throw;
            }

            // With shell execute, Process.Start returns null when no new process was started.
            // Processes whose upper-cased name begins with DSA are listed to help diagnose this
            // case.
            if (p is null)
            {
                foreach (Process p1 in Process.GetProcesses())
                {
                    if (p1.ProcessName.ToUpperInvariant().StartsWith("DSA"))
                    {
                        Global.Logging.TraceInformation(String.Format("{0} {1}", p1.Id, p1.ProcessName),
                            typeof(Program),
                            "RestartAsAdmin");
                    }
                }

                Global.Logging.TraceWarning("Failed to restart process (" + startInfo.WorkingDirectory + ", " +
                                            startInfo.FileName + ", " + startInfo.Arguments + ")", typeof(Program),
                    "RestartAsAdmin");
            }
            else
            {
                // A process that has already exited cannot carry out the install, so this is
                // reported as an error rather than a handoff.
                if (p.HasExited)
                {
                    throw new Exception("Failed to restart process (" + startInfo.FileName + ", " +
                                        startInfo.Arguments + "): Already exited");
                }

                // Ids below 0 or above 1000000000 are rejected before Main multiplies the id by
                // ten for the exit code.
                if (p.Id < 0 || p.Id > 1000000000)
                {
                    throw new Exception(String.Format("Failed to restart process ({0}, {1}): Invalid process id {2}",
                        startInfo.FileName, startInfo.Arguments, p.Id));
                }
            }

            // Null only in the no-process branch above; every other path has returned a checked id
            // or thrown.
            return p?.Id;
        }

        /// <summary>
        /// Disposes the logger and clears Global.Logging, then passes the exit code through
        /// unchanged.
        /// </summary>
        private static int Exit(int exitcode)
        {
            Global.Logging?.Dispose();
            Global.Logging = null;
            return exitcode;
        }

        /// <summary>
        /// Non-production builds open the beta landing page; production builds open the regular
        /// one. Both URLs come from shared resources.
        /// </summary>
        private static string GetDsaUrl()
        {
            // Send user to a known landing page
            if (!Common.IsProdBuild())
            {
                return Intel.DSA.CommonCore.Resources.Resources.DsaBetaUrl;
            }

            return Intel.DSA.CommonCore.Resources.Resources.DsaUrl;
        }

        /// <summary>
        /// Last-resort handler for exceptions outside Main's try, following the same logging and
        /// telemetry pattern as Main's catch blocks.
        /// </summary>
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs args)
        {
            // ExceptionObject may be a non-Exception object; such a value is ignored.
            Exception ex = args.ExceptionObject as Exception;
            if (ex is null)
            {
                return;
            }

            // Each branch swallows its own failures, for example when Global.Telemetry is not
            // assigned yet, so the handler itself never throws.
            if (ex is FileNotFoundException fileNotFoundException)
            {
                try
                {
                    CrossSolutionCommon.SafeLogError("Unhandled FileNotFoundException, file: " + fileNotFoundException.FileName,
                        fileNotFoundException, typeof(Program), "CurrentDomain_UnhandledException");
                    Global.Telemetry.RecordException(
                        new ServiceHelperFileNotFoundException("File: " + fileNotFoundException.FileName),
                        typeof(Program),
                        false, "CurrentDomain_UnhandledException");
                }
                catch
                {
                }
            }
            else
            {
                try
                {
                    CrossSolutionCommon.SafeLogError("Unhandled exception", ex, typeof(Program),
                        "CurrentDomain_UnhandledException");
                    Global.Telemetry.RecordException(ex, typeof(Program), false, "CurrentDomain_UnhandledException");
                }
                catch
                {
                }
            }

        }
    }
}
