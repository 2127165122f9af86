namespace DSAExternalService
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using DSAExternalService.ClientModels;
    using DSAServiceCore.Models;

    /// <summary>
    /// WCF return type for a detection.   This is returned when the application has the latest
    /// detection data and doesn't require a detection - and the application's
    /// and the service's ruleset versions do not match.
    /// This class also includes the exception object used for faults caught
    /// within the GetProductsAndDownloads function.
    /// </summary>
    [DataContract]
    public class DetectionResult : BaseResponse
    {
        /// <summary>
        /// Gets or sets a value indicating the index of the scan result stored within the session.
        /// Depraceated.
        /// </summary>
        [DataMember]
        public ulong SessionId { get; set; }

        /// <summary>
        /// Gets or sets the detection tree. This should not be used for new external api code.  Use the device member instead.
        /// </summary>
        [DataMember]
        public SystemInventoryNode Inventory { get; set; }

        /// <summary>
        /// Gets or sets a single set of detected devices and drivers for a single language and country combination.
        /// </summary>
        [DataMember]
        public List<Device> Devices { get; set; }
    }
}
