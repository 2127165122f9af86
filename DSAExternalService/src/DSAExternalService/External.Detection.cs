namespace DSAExternalService
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using DSAExternalService.ClientModels;
    using DSAServiceCore.Controllers.Session;
    using DSAServiceCore.Models;
    using Intel.DSA.CommonCore.Global;
    using Intel.DSA.CommonCore.Models.Telemetry;
    using Resources;

    /// <summary>
    /// Implements the "Detection" WCF service
    /// </summary>
    public partial class External : IDetection
    {
        /// <summary>
        /// This command is deprecated - GetProductsAndDownloads should be used instead
        /// </summary>
        /// <param name="language">The language code (i.e. "en")</param>
        /// <param name="country">The country code (i.e. "US")</param>
        /// <returns>A set of detected devices and drivers for the specified language and country</returns>
        public DetectionResult GetDownloads(string language, string country)
        {
            return this.GetProductsAndDownloads(language, country);
        }

        /// <summary>
        /// Flattens every category's devices into one list, keeping only devices that have at least
        /// one update id. Only the first update id of each device is looked up; any further ids are
        /// ignored.
        /// </summary>
        private List<Device> PopulateDevices(ScanResults results)
        {
            List<Device> devices = new List<Device>();

            foreach (KeyValuePair<string, Category> kvp in results.DevicesAndDrivers.Categories)
            {
                Category cat = kvp.Value;

                foreach (DeviceDetails categoryDevice in cat.Devices)
                {
                    if (categoryDevice.UpdateIds.Count > 0)
                    {
                        // No match in AvailableUpdates leaves updateRecord null, and the device is
                        // then reported with id 0.
                        DSAServiceCore.Models.AvailableUpdate updateRecord = results.AvailableUpdates.FirstOrDefault(u => u.Id == categoryDevice.UpdateIds[0]);
                        // The cast from the internal id to uint reinterprets a negative id as a
                        // large unsigned value rather than failing.
                        uint updateId = updateRecord != null ? (uint)updateRecord.Id : 0;

                        Device device = new Device
                        {
                            CurrentDriverVersion = categoryDevice.CurrentDriverVersion,
                            UnmodifiedCurrentDriverVersion = categoryDevice.CurrentDriverVersion,

                            Category = cat.Name,
                            Id = updateId,
                            Name = categoryDevice.Name,

                            UpdatedDriver = new ClientModels.AvailableUpdate { Id = updateId }
                        };

                        // _08/09/2018_ - TDS requirement - check against null because if there is no update than then this will be false and an invalid update id will be sent.
                        if (updateRecord != null)
                        {
                            device.UpdatedDriver.Name = updateRecord.Name;
                            device.UpdatedDriver.Description = updateRecord.Description;
                            device.UpdatedDriver.ExtendedDescription = updateRecord.LongDescription; // CR#077 - renamed to ExtendedDescription in external api while internally using the updateRecord.LongDescription property.
                            device.UpdatedDriver.Version = updateRecord.Version;
                            device.UpdatedDriver.FileSize = updateRecord.FileSize;
                            device.UpdatedDriver.IsUpdate = true;
                            // An update is blocked when it has an unmet dependency or needs the
                            // opt-in message first; for example, IsBlockedByDependency false with
                            // SolutionMessageOptIn still gives UpdateAllowed false.
                            device.UpdatedDriver.UpdateAllowed = !(updateRecord.IsBlockedByDependency || updateRecord.ShowMessagePreExpand == Intel.DSA.CommonCore.Rules.Enums.PreExpandMessageType.SolutionMessageOptIn);
                            device.UpdatedDriver.ReleaseDate = updateRecord.ReleaseDate;
                            device.UpdatedDriver.Is4Id = (updateRecord.ShowMessagePreExpand == Intel.DSA.CommonCore.Rules.Enums.PreExpandMessageType.SolutionMessageOptIn);
                            device.UpdatedDriver.IsBlockedByDependency = updateRecord.IsBlockedByDependency;
                            device.UpdatedDriver.PreviouslyDownloaded = updateRecord.PreviouslyDownloaded;
                            device.UpdatedDriver.LearnMoreRecordId = (uint)updateRecord.Id;
                            device.UpdatedDriver.DownloadUrl = updateRecord.DownloadUrl;
                            device.UpdatedDriver.DcRecordUrl = updateRecord.DcRecordUrl;
                            device.UpdatedDriver.UnmodifiedVersion = updateRecord.Version;
                            // Any message type other than the zero value turns on the pre-install
                            // message.
                            device.UpdatedDriver.ShowMessagePreInstall = (uint)updateRecord.ShowMessagePreExpand > 0;
                            device.UpdatedDriver.PreInstallMessage = updateRecord.PreExpandMessageContent;
                            device.UpdatedDriver.RequirePreInstallOptIn = updateRecord.ShowMessagePreExpand == Intel.DSA.CommonCore.Rules.Enums.PreExpandMessageType.SolutionMessageOptIn;
                        }
                        else
                        {
                            // With no matching update record, the driver is reported as not an
                            // update with id 0, and only Is4Id is set.
                            device.UpdatedDriver.IsUpdate = false;
                            device.UpdatedDriver.Is4Id = true; // CR#106 - this value should be true to indicate that the update must be purchased before it can be installed.
                        }

                        devices.Add(device);
                    }
                }
            }

            return devices;
        }

        /// <summary>
        /// Retrieves the result of the most recent detection attempt. If this is the first detection attempt, an automatic
        /// detection attempt will be started in lieu of attempting to fetching the most recent data. If the application were
        /// to automatically detect on launch (which would slow down the application launch time), then the first call to this
        /// function would likely fail as detection might still be in progress.
        /// </summary>
        /// <param name="language">The language code (i.e. "en")</param>
        /// <param name="country">The country code (i.e. "US")</param>
        /// <returns>A set of detected devices and drivers for the specified language and country</returns>
        public DetectionResult GetProductsAndDownloads(string language, string country)
        {
            try
            {
                // The culture is set on this thread before fetching, so localized text in the
                // results follows the caller's language and country.
                Intel.DSA.CrossCommonCore.Rules.Enums.UserLanguage locale = Localization.GetUserLanguageFromUriPath(language, country);
                Localization.SetThreadCulture(locale);

                // Blocks on the asynchronous result; a failed task surfaces here as an
                // AggregateException, which the general catch handles.
                var results = PersistentSession.GetInstance().GetResults(locale, 0, false).Result;

                // SessionId is always 1 and Inventory always null; both remain only so existing
                // clients still deserialize the contract.
                var objectToReturn = new DetectionResult
                {
                    SessionId = 1,
                    Inventory = null
                };

                objectToReturn.Devices = this.PopulateDevices(results);

                // Traces every device and update field, including download urls, each time this
                // call is made.
                Logging.TraceInformation("Sending the following data to WCF client:", this.GetType(), "GetProductsAndDownloads");
                foreach (Device device in objectToReturn.Devices)
                {
                    Logging.TraceInformation($"Record {device.UpdatedDriver.Id} device data: Device Name {device.Name}, Category: {device.Category}, Unmodified Current Driver Version: {device.UnmodifiedCurrentDriverVersion}, Current Driver Version: {device.CurrentDriverVersion}", this.GetType(), "GetProductsAndDownloads");
                    Logging.TraceInformation($"Record {device.UpdatedDriver.Id} update data: Version {device.UpdatedDriver.Version}, UnmodifiedVersion {device.UpdatedDriver.UnmodifiedVersion}, Release Date: {device.UpdatedDriver.ReleaseDate}, File Size: {device.UpdatedDriver.FileSize}, File Url: {device.UpdatedDriver.DownloadUrl} IsUpdate: {device.UpdatedDriver.IsUpdate}, UpdateAllowed: {device.UpdatedDriver.UpdateAllowed}, Description: {device.UpdatedDriver.Description}", this.GetType(), "GetProductsAndDownloads");
                }

                objectToReturn.Success = true;

                return objectToReturn;
            }
            catch (System.Net.Http.HttpRequestException ex)
            {
                return new DetectionResult { Success = false, Exception = new System.ServiceModel.ExceptionDetail(ex) };
            }
            catch (Exception ex)
            {
                Telemetry.RecordException(ex, this.GetType(), false, "GetProductsAndDownloads");

                return new DetectionResult { Success = false, Exception = new System.ServiceModel.ExceptionDetail(ex) };
            }
        }
    }
}
