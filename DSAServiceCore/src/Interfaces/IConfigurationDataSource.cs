namespace DSAServiceCore.Interfaces
{
    using System.Collections.Generic;
    using DSAServiceCore.Models;

    /// <summary>
    /// The configuration and catalog held by the DSA data.
    /// </summary>
    public interface IConfigurationDataSource
    {
        string GetRebarConfiguration();

        List<AvailableUpdate> GetUpdates();

        DsaVersionInfo GetDsaVersion();
    }
}
