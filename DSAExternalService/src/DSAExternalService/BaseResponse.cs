namespace DSAExternalService
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using System.ServiceModel;

    /// <summary>
    /// Base response class for WCF calls. Returned by WCF if an exception occurs
    /// while processing a request and a fault exception was not created.
    /// </summary>
    [DataContract]
    public class BaseResponse
    {
        /// <summary>
        /// Gets or sets a value indicating whether the request was handled successfully.
        /// </summary>
        [DataMember]
        public bool Success { get; set; }

        /// <summary>
        /// Gets or sets a single exception information object to be returned to the calling application..
        /// </summary>
        [DataMember]
        public ExceptionDetail Exception { get; set; }

        /// <summary>
        /// Gets or sets an optional list of exception information objects to be returned to the calling application.
        /// This will contain a list of errors encountered while running the api (such as a product not being able
        /// to be detected) - otherwise it is null.
        /// </summary>
        [DataMember]
        public List<ExceptionDetail> AdditionalExceptions { get; set; }
    }
}
