namespace DSAExternalService
{
    using DSARestService;

    /// <summary>
    /// Provides the WCF SelfUpdate service implementation.
    /// </summary>
    public partial class External : ISelfUpdate
    {
        /// <summary>
        /// Determines if the current service module can be updated.
        /// </summary>
        /// <returns>Returns the relative url path to the newest installer if an update is available, or null if the current installation is the newest version.</returns>
        public DSARestService.ClientModels.IsLatestResult IsLatest()
        {
            // Blocks until the check finishes; a failure surfaces as an AggregateException with no
            // telemetry recorded.
            return new SelfUpdate().IsLatest().Result;
        }
    }
}
