namespace DSAExternalService
{
    using System.Collections.Generic;
    using System.ServiceModel;
    using DSARestService.ClientModels;

    /// <summary>
    /// The "Detection" WCF service interface
    /// </summary>
    [ServiceContract]
    public interface IDetection
    {
        /// <summary>
        /// Retrieves the result of the most recent detection attempt. If this is the first detection attempt, an automatic
        /// detection attempt will be started in lieu of attempting to fetching the most recent data. If the application were
        /// to automatically detect on launch (which would slow down the application launch time), then the first call to this
        /// function would likely fail as detection might still be in progress.
        /// </summary>
        /// <param name="language">The language code (i.e. "en")</param>
        /// <param name="country">The country code (i.e. "US")</param>
        /// <returns>A set of detected devices and drivers for the specified language and country</returns>
        [OperationContract]
        DetectionResult GetProductsAndDownloads(string language, string country);

        /// <summary>
        /// This command is deprecated - GetProductsAndDownloads should be used instead
        /// </summary>
        /// <param name="language">The language code (i.e. "en")</param>
        /// <param name="country">The country code (i.e. "US")</param>
        /// <returns>A set of detected devices and drivers for the specified language and country</returns>
        [OperationContract]
        DetectionResult GetDownloads(string language, string country);
    }

    /// <summary>
    /// The "Download" WCF service interface
    /// </summary>
    [ServiceContract]
    public interface IDownload
    {
        /// <summary>
        /// Starts the download of one or more drivers.
        /// </summary>
        /// <param name="sessionId">Not used.</param>
        /// <param name="recordIds">The list of records (drivers) to be downloaded.</param>
        [OperationContract]
        void StartDownload(ulong sessionId, List<uint> recordIds);

        /// <summary>
        /// Gets the download progress on all current downloads.
        /// </summary>
        /// <param name="sessionId">Not used.</param>
        /// <returns>A list of <see cref="DSARestService.ClientModels.DownloadStatus"/> objects for the records being downloaded.</returns>
        [OperationContract]
        List<DSARestService.ClientModels.DownloadStatus> DownloadProgress(ulong sessionId);

        /// <summary>
        /// Cancels a download if a record id is specified, or all downloads if the record id is not specified.
        /// </summary>
        /// <param name="sessionId">Not used.</param>
        /// <param name="recordId">Specifies which update's download to cancel.  If this parameter is 0, all downloads are canceled.</param>
        [OperationContract]
        void CancelDownload(ulong sessionId, uint? recordId);
    }

    /// <summary>
    /// The "Install" WCF service interface
    /// </summary>
    [ServiceContract]
    public interface IInstall
    {
        /// <summary>
        /// Starts the installation process of one or more drivers.
        /// </summary>
        /// <param name="sessionId">Not used.</param>
        /// <param name="recordIds">A list of update IDs to install.</param>
        [OperationContract]
        void StartInstall(ulong sessionId, List<uint> recordIds);

        /// <summary>
        /// Gets the status of all updates currently being installed.
        /// </summary>
        /// <param name="sessionId">Not used/</param>
        /// <returns>A list of installation statuses, where each item in the list represents the installation progress of the specified update.</returns>
        [OperationContract]
        List<DSARestService.ClientModels.InstallStatus> InstallProgress(ulong sessionId);

        /// <summary>
        /// Cancel an update installation. If the update id specified is null or 0, then all installations
        /// are cancelled.
        /// </summary>
        /// <param name="sessionId">Not used.</param>
        /// <param name="recordId">The update id for which an installation should be cancelled.</param>
        [OperationContract]
        void CancelInstall(ulong sessionId, uint? recordId);
    }

    /// <summary>
    /// The "SelfUpdate" WCF service interface
    /// </summary>
    [ServiceContract]
    public interface ISelfUpdate
    {
        /// <summary>
        /// Determines if the current service module can be updated.
        /// </summary>
        /// <returns>Returns the relative url path to the newest installer if an update is available, or null if the current installation is the newest version.</returns>
        [OperationContract]
        DSARestService.ClientModels.IsLatestResult IsLatest();
    }
}

namespace DSAExternalService
{
    using System.ServiceModel;

    /// <summary>
    /// The "External" WCF service: detection, download, install and self-update together.
    /// </summary>
    [ServiceContract]
    public interface IExternal : IDetection, IDownload, IInstall, ISelfUpdate
    {
    }
}
