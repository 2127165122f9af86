namespace DSACommunicationService
{
    using System;
    using System.IO;
    using System.ServiceModel;
    using System.Threading.Tasks;
    using DSACommunicationService.Controllers;
    using DSAServiceCore.Controllers;
    using DSAServiceCore.Controllers.Computer;
    using DSAServiceCore.Controllers.DsaWebClient;
    using DSAServiceCore.Controllers.Session;
    using DSAServiceCore.Interfaces;
    using DSAServiceCore.Models;
    using DSAServiceCore.WcfModels;
    using Intel.DSA.CommonCore;
    using Intel.DSA.CommonCore.Controllers;
    using Intel.DSA.CommonCore.Controllers.Computer;
    using Intel.DSA.CommonCore.Enums;
    using Intel.DSA.CommonCore.Global;
    using Intel.DSA.CommonCore.Helpers;
    using Intel.DSA.CommonCore.Interfaces;
    using Intel.DSA.CommonCore.Interop;
    using Intel.DSA.CommonCore.WcfModels;
    using Microsoft.Win32.SafeHandles;
    using Publicinterface;

    /// <summary>
    /// connect GUI with DSA service
    /// </summary>
    public class Dsa : IDsa, IInstall, INotification, ISettings
    {
        /// <summary>
        /// Gets the install detail.
        /// </summary>
        /// <param name="updateId">The update unique identifier.</param>
        /// <returns></returns>
        public InstallDetail GetInstallDetail(int updateId)
        {
            // Install details come from the single shared session instance.
            return PersistentSession.GetInstance().GetInstallDetail(updateId);
        }

        /// <summary>
        /// Opens the folder dialog result.
        /// </summary>
        /// <param name="selectFolderResult">
        /// The select folder result. 
        /// </param>
        /// <param name="selectedFolder">
        /// The selected folder. 
        /// </param>
        public void OpenFolderDialogResult(SelectFolderResult selectFolderResult, string selectedFolder)
        {
            // Every failure is logged and not rethrown, so the WCF caller never sees a fault from
            // this operation.
            try
            {
                // Only Success goes on to change the folder; every other result just tells the GUI
                // and logs it.
                switch (selectFolderResult)
                {
                    case SelectFolderResult.Success:
                        HandleFolderSelected(selectedFolder);
                        break;
                    case SelectFolderResult.InvalidDirectoryError:
                        // WebSocket notices are sent fire-and-forget with errors swallowed, so a
                        // failed send never changes the WCF call's result and never throws into
                        // the caller.
                        Task.Run(async () =>
                        {
                            try
                            {
                                 await new WebSocketController().SendOpenDialogFolderResult(WebSocketErrorCode.InvalidDirectory, 
                                     "User chose an invalid directory");
                            }
                            catch 
                            {

                            }
                        });

                        // The trace is written right away, without waiting for the background send
                        // to finish.
                        Logging.TraceInformation("User selected invalid folder", this.GetType(), nameof(this.OpenFolderDialogResult));
                        break;
                    case SelectFolderResult.UserCanceledError:
                        Task.Run(async () =>
                        {
                            try
                            {
                                await new WebSocketController().SendOpenDialogFolderResult(WebSocketErrorCode.UserCanceled,
                                    "User cancelled dialog");
                            }
                            catch
                            {
                            }
                        });
                        Logging.TraceInformation("User cancelled folder dialog", this.GetType(), nameof(this.OpenFolderDialogResult));
                        break;
                    case SelectFolderResult.TrayOpenFolderError:
                        Task.Run(async () =>
                        {
                            try
                            {
                                await new WebSocketController().SendOpenDialogFolderResult(WebSocketErrorCode.InternalError,
                                    "Tray failed to open dialog");
                            }
                            catch
                            {

                            }
                        });
                        Logging.TraceError("Tray failed to open folder dialog", this.GetType(), nameof(this.OpenFolderDialogResult));
                        break;
                    case SelectFolderResult.ServiceHelperOpenFolderError:
                        Task.Run(async () =>
                        {
                            try
                            {
                                await new WebSocketController().SendOpenDialogFolderResult(WebSocketErrorCode.InternalError,
                                    "SeviceHelper failed to open dialog");
                            }
                            catch { }
                        });

                        Logging.TraceError("ServiceHelper failed to call Tray to open folder dialog", this.GetType(), nameof(this.OpenFolderDialogResult));
                        break;
                }
            }
            catch (Exception exception)
            {
                Logging.TraceError(exception, this.GetType(), nameof(this.OpenFolderDialogResult));
            }
        }

        /// <summary>
        /// Sets the system default language.
        /// </summary>
        /// <param name="currentCultureName">Name of the current culture.</param>
        public void SetSystemDefaultLanguage(string currentCultureName)
        {
            // An unknown culture name or a failed save is only logged, so the caller gets no error
            // and the language stays as it was.
            try
            {
                var userLanguage = LocalizationController.GetUserLanguageFromCultureName(currentCultureName);
                new SettingsController().SetSystemDefaultLanguage(userLanguage);
            }
            catch (Exception exception)
            {
                Logging.TraceError(exception, this.GetType(), nameof(this.SetSystemDefaultLanguage));
            }
        }

        /// <summary>
        /// Handles the folder selected.
        /// </summary>
        /// <param name="selectedFolder">The new DSA directory.</param>
        private void HandleFolderSelected(string selectedFolder)
        {
            // Empty, whitespace-only or over-256-character paths are rejected before any settings
            // are read or any path is normalised.
            if (string.IsNullOrWhiteSpace(selectedFolder) || selectedFolder.Length > 256)
            {
                Task.Run(async () =>
                {
                    try
                    {
                        await new WebSocketController().SendOpenDialogFolderResult(WebSocketErrorCode.InvalidDirectory,
                            "User chose an invalid directory");
                    }
                    catch { }
                });
                return;
            }

            Logging.TraceInformation("User selected new DSA folder", this.GetType(), nameof(this.HandleFolderSelected));
            ISettingsRead readOnlySettings = new SettingsReadController();
            
            string originalDataFolder = readOnlySettings.GetDsaDataDirectory();
            string originalDownloadFolder = readOnlySettings.GetDsaDownloadDirectory();
            string originalServiceLogFolder = readOnlySettings.GetDsaServiceLogDirectory();
            string originalLocalLogFolder = readOnlySettings.GetDsaLocalLogDirectory();
            string originalInstallsLogFolder = readOnlySettings.GetDsaInstallsLogDirectory();

            // Both sides are made full paths so the comparison below is not fooled by relative or
            // differently written forms of the same folder.
            string originalDsaDirectory = Path.GetFullPath(readOnlySettings.GetDsaDirectory());
            string normalizedSelectedFolder = Path.GetFullPath(selectedFolder);

            try
            {
                // If the "Dsa" folder name cannot be added the selection is treated as invalid,
                // since the rest of the method needs the final path.
                normalizedSelectedFolder = Common.AddDsaToPathIfNeeded(normalizedSelectedFolder);
            }
            catch
            {
                Task.Run(async () =>
                {
                    try
                    {
                        await new WebSocketController().SendOpenDialogFolderResult(WebSocketErrorCode.InvalidDirectory,
                            "User chose an invalid directory");
                    }
                    catch { }
                });
                return;
            }

            // Don't change DSA directory if it didn't change
            if (normalizedSelectedFolder.Equals(originalDsaDirectory, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }
            
            IFileSystemSafety fileSystem = new FileSystemSafetyController(new FileSystemController());
            bool directorySuccess = false;

            try
            {
                // An exception while creating the directories is logged and handled the same as a
                // false result, so the user always receives InvalidDirectory.
                directorySuccess = fileSystem.CreateOrVerifyDsaDirectoriesAndFiles(normalizedSelectedFolder);
            }
            catch(Exception exception)
            {
                Logging.TraceError("Create DSA directory failed", exception, this.GetType(), nameof(this.HandleFolderSelected));
            }


            // Settings are changed only after the new directories and files exist and pass
            // verification, so the service never points at a missing folder.
            if (!directorySuccess)
            {
                Task.Run(async () =>
                {
                    try
                    {
                        await new WebSocketController().SendOpenDialogFolderResult(WebSocketErrorCode.InvalidDirectory,
                            "User chose an invalid directory");
                    }
                    catch { }
                });
                return;
            }

            try
            {
                DSAServiceCore.Interfaces.ISettings settings = new SettingsController();
                settings.SetDsaDirectory(normalizedSelectedFolder);
                // The fallback flag is cleared as soon as the user's folder is saved.
                settings.SetDsaDirectoryFallback(false);
            }
            catch (ArgumentException)
            {
                Task.Run(async () =>
                {
                    try
                    {
                       await new WebSocketController().SendOpenDialogFolderResult(WebSocketErrorCode.InvalidDirectory,
                           "User chose an invalid directory");
                    }
                    catch { }
                });
                return;
            }
            catch (Exception)
            {
                Task.Run(async () =>
                {
                    try
                    {
                        await new WebSocketController().SendOpenDialogFolderResult(WebSocketErrorCode.SaveError,
                            "New DSA folder not saved");
                    }
                    catch { }
                });
                
                return;
            }

            // Success is sent to the GUI before files are moved, so the GUI does not wait on the
            // move.
            Task.Run(async () =>
            {
                try
                {
                    await new WebSocketController().SendOpenDialogFolderResult(normalizedSelectedFolder);
                }
                catch { }
            });

            // Logging is re-pointed at the new service log directory before the files move, so new
            // log output goes to the new folder while old log files are still being moved.
            Logging.Initialize(readOnlySettings.GetDsaServiceLogDirectory(), null, false, true);

            NetworkLogging.Initialize(readOnlySettings.GetDsaServiceLogDirectory(), "Network.log", true, true);

            // Failures to restart logging in the tray or the update service are ignored, since the
            // new directory is already saved.
            try
            {
                ServiceHelper.RestartTrayLogging();
                using (var updateClientProxy = new DalnoRen.UpdateClient())
                {
                    updateClientProxy.RestartLogging();
                }
            }
            catch
            {
            }

            // The move runs in the background after a fixed 2-second delay; it does not wait for
            // the restarts to finish.
            Task.Run(async () =>
            {
                // Delay to give Tray and Updates a chance to restart logging
                // so that any access to old-dir log files which may cause a 
                // Restart Manager prompt from RestartClient.exe has some time to 
                // exit
                await Task.Delay(2000);

                // New paths are read again from settings after the directory change, so each pair
                // is old location to new location; the originals were captured before
                // SetDsaDirectory for this reason.
                MoveFilesToNewFolder(originalDataFolder, readOnlySettings.GetDsaDataDirectory());
                MoveFilesToNewFolder(originalDownloadFolder, readOnlySettings.GetDsaDownloadDirectory());
                MoveFilesToNewFolder(originalServiceLogFolder, readOnlySettings.GetDsaServiceLogDirectory());
                MoveFilesToNewFolder(originalLocalLogFolder, readOnlySettings.GetDsaLocalLogDirectory());
                MoveFilesToNewFolder(originalInstallsLogFolder, readOnlySettings.GetDsaInstallsLogDirectory());
            });
        }


       /// <summary>
        /// Moves most files from one directory to another.
        /// </summary>
        /// <param name="oldDirectory">The old directory.</param>
        /// <param name="newDirectory">The new directory.</param>
        private void MoveFilesToNewFolder(string oldDirectory, string newDirectory)
        {

            /*
             * Don't move files that:
             *    1) Prevent the directory from being renamed:
             *    https://docs.microsoft.com/en-us/windows/desktop/FileIO/naming-a-file
             *    Files currently opened exclusively (for writing or deletion)
             *    (Just check to be safe)
             *    2) Fail the file safety checks, in the old or the new directory
             * 
             * Beyond that, try moving all other files.
             */

            try
            {
                // Don't want to move the file pointers if there is a problem with the original folder
                IFileSystemSafety fileSystem = new FileSystemSafetyController(new FileSystemController());
                Kernel32Controller kernel32Controller = new Kernel32Controller();

                // If the old directory fails the safety check nothing is moved, and the files stay
                // in the old folder even though settings now point at the new one.
                PathSafetyEnum safetyEnum = fileSystem.IsDirectorySafe(oldDirectory);
                if(safetyEnum != PathSafetyEnum.Success)
                {
                    Logging.TraceInformation(
                        $"Aborting file move, directory is not safe {safetyEnum}", this.GetType(),
                        nameof(this.MoveFilesToNewFolder));
                    return;
                }

                // Each file is handled in its own try block, so one locked or rejected file does
                // not stop the others from being moved.
                foreach (string oldFileName in Directory.EnumerateFiles(oldDirectory))
                {
                    try
                    {
                        // Need to open files with FileShare.Delete or file rename will fail with
                        // a sharing violation exception even on shared files
                        using (
                            FileStream stream = new FileStream(
                                oldFileName,
                                FileMode.Open,
                                FileAccess.Read,
                                FileShare.Read | FileShare.Delete))
                        {
                            // Will reject read-only files or if handle ACLs don't match file ACLs
                            if (fileSystem.IsFileSafe(oldFileName) != PathSafetyEnum.FileSafe)
                            {
                                continue;
                            }

                            string newFileName = Path.Combine(newDirectory, Path.GetFileName(oldFileName));
                            if (File.Exists(newFileName))
                            {
                                // A name clash is resolved by appending ".001" once only; if that
                                // name also exists, the move throws, the catch below skips the
                                // file, and it stays in the old folder.
                                newFileName += ".001";
                            }
                            // The target path is checked too, so a file is never moved onto a path
                            // that fails the safety checks.
                            if (fileSystem.IsFileSafe(newFileName) != PathSafetyEnum.FileSafe)
                            {
                                continue;
                            }

                            // The directory handle is opened and checked before each move; an
                            // invalid handle skips only this file, but an unsafe new directory
                            // ends the whole move for this folder.
                            using (
                                SafeFileHandle handle = new SafeFileHandle(
                                    kernel32Controller.GetNoWriteDirectoryHandle(newDirectory),
                                    true))
                            {
                                if (handle == null || handle.IsInvalid)
                                {
                                    continue;
                                }

                                /*
                                 * Don't set up another file pointer in the new directory if something eats our directory handle immediately.
                                 * If something was going to change the directory at this point we're SOL anyways, but it's worth the check.
                                 * It won't help against a race in moving the file but that is a corner case.
                                 */
                                if (fileSystem.IsDirectorySafe(newDirectory) != PathSafetyEnum.Success)
                                {
                                    // Don't continue trying to move files if the new directory looks suspicious
                                    return;
                                }
                            }

                            // Moving the file is a metadata operation only, so it's very fast. 
                            File.Move(oldFileName, newFileName);
                        }
                    }
                    catch { }
                }
            }
            catch { }
        }

        /// <summary>
        /// Gets the last scan details.
        /// </summary>
        /// <returns></returns>
        public AutoDetectDetails GetLastScanDetails()
        {
            // A new settings controller is made on each call, so the last scan details reflect the
            // current saved settings.
            return new AutoCheckScanController(new SettingsController()).GetAutoDetectDetails();
        }

        /// <summary>
        /// Adds the event notification.
        /// </summary>
        /// <param name="notificationType">Type of the notification.</param>
        public void AddEventNotification(EventNotificationTypes notificationType)
        {
            // The event is recorded in the single shared session instance.
            PersistentSession.GetInstance().AddEventNotification(notificationType);
        }

        
    }

    /// <summary>
    /// These three contracts are implemented together by Dsa, and each operation is exposed over
    /// WCF.
    /// </summary>
    [ServiceContract]
    public interface IInstall
    {
        [OperationContract]
        InstallDetail GetInstallDetail(int updateId);
    }

    [ServiceContract]
    public interface INotification
    {
        /// <summary>
        /// Gets the last scan details.
        /// </summary>
        [OperationContract]
        AutoDetectDetails GetLastScanDetails();

        /// <summary>
        /// Adds the event notification.
        /// </summary>
        /// <param name="notificationType">Type of the notification.</param>
        [OperationContract]
        void AddEventNotification(EventNotificationTypes notificationType);
    }

    [ServiceContract]
    public interface ISettings
    {
        [OperationContract]
        void OpenFolderDialogResult(SelectFolderResult selectFolderResult, string selectedFolder);

        [OperationContract]
        void SetSystemDefaultLanguage(string currentCultureName);
    }
}
