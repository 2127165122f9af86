using System;

namespace Intel.DSA.CommonCore.Models.Telemetry
{
    /// <summary>
    /// A download or install asked for an id that is not an update of the last scan.
    /// </summary>
    public class InvalidDownloadRecordIdException : Exception
    {
        public InvalidDownloadRecordIdException() : base("Invalid download record id")
        {
        }
    }

    /// <summary>
    /// The service helper could not find a file it needs.
    /// </summary>
    public class ServiceHelperFileNotFoundException : Exception
    {
        public ServiceHelperFileNotFoundException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// The service started on a machine without the required .NET Framework.
    /// </summary>
    public class OnStartDotNetFrameworkNotInstalledException : Exception
    {
        public OnStartDotNetFrameworkNotInstalledException() : base("Required .NET Framework version is not installed")
        {
        }
    }
}

namespace Intel.DSA.CommonCore.Models.Telemetry
{
    /// <summary>
    /// Information record: the service added the DSA folder to the configured directory.
    /// </summary>
    public class DsaAddedToDirectoryPath
    {
    }
}
