namespace DSAServiceCore.Controllers.Configuration
{
    using System;
    using System.Collections.Generic;
    using System.Text.Json;
    using DSAServiceCore.Interfaces;
    using DSAServiceCore.Models;

    /// <summary>
    /// Reads the entries of the DSA data zip downloaded from DataUri.
    /// </summary>
    public class ConfigurationDataSourceController : IConfigurationDataSource
    {
        private const string REBAR_ENTRY = "Rebar.json";
        private const string UPDATES_ENTRY = "Updates.json";
        private const string DSA_VERSION_ENTRY = "DsaVersion.json";

        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };

        private readonly ZipController _zip;

        public ConfigurationDataSourceController(ZipController zip, Uri dataUri)
        {
            _zip = zip;
            DataUri = dataUri;
        }

        /// <summary>
        /// Relative addresses in the data resolve against this URI.
        /// </summary>
        public Uri DataUri { get; }

        public string GetRebarConfiguration()
        {
            return _zip.ReadEntryText(REBAR_ENTRY);
        }

        /// <summary>
        /// The update catalog; download addresses are made absolute against the data URI.
        /// </summary>
        public List<AvailableUpdate> GetUpdates()
        {
            var updates = JsonSerializer.Deserialize<List<AvailableUpdate>>(_zip.ReadEntryText(UPDATES_ENTRY), Options);
            foreach (AvailableUpdate update in updates)
            {
                update.DownloadUrl = update.DownloadUrl == null ? null : new Uri(DataUri, update.DownloadUrl).AbsoluteUri;
            }

            return updates;
        }

        /// <summary>
        /// The newest published DSA version and the relative URL of its installer.
        /// </summary>
        public DsaVersionInfo GetDsaVersion()
        {
            return JsonSerializer.Deserialize<DsaVersionInfo>(_zip.ReadEntryText(DSA_VERSION_ENTRY), Options);
        }
    }
}
