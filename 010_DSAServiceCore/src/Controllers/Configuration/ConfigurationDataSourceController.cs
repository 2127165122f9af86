namespace DSAServiceCore.Controllers.Configuration
{
    using System;
    using DSAServiceCore.Interfaces;

    /// <summary>
    /// Reads the entries of the DSA data zip downloaded from DataUri.
    /// </summary>
    public class ConfigurationDataSourceController : IConfigurationDataSource
    {
        private const string REBAR_ENTRY = "Rebar.json";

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
    }
}
