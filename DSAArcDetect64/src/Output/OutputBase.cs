/*
 * Base for the console output modes. It keeps the data URI and OEM name from the command line and
 * loads the rebar configuration into the Config field for subclasses. LoadConfig first looks for a
 * cached download of the data URI, opens it as a zip and takes the rebar configuration text from
 * it. Only when that yields nothing does it read Rebar.json from the working directory.
 */
using DSAArcDetect64.Models;
using DSAServiceCore;
using DSAServiceCore.Controllers;
using DSAServiceCore.Controllers.Configuration;
using DSAServiceCore.Interfaces;
using DSAServiceCore.Models;
using System;
using System.IO;
using System.Text;

namespace DSAArcDetect64.Output
{
    public abstract class OutputBase
    {
        private const string REBAR_CONFIG_FILENAME = @"Rebar.json";

        protected Config Config;

        protected Uri DataUri { get; }
        protected string OemName { get; }

        public virtual void RunDetection()
        {
        }

        protected OutputBase(Uri dataUri, string oemName)
        {
            DataUri = dataUri;
            OemName = oemName;
        }

        protected void LoadConfig()
        {
            // Try from cache, fallback to file
            if (!LoadConfigFromCache() && !LoadConfigFromFile())
            {
                // Reached only when the cache gave no config and the file parsed to null. A
                // missing file throws from File.OpenRead before this point.
                throw new Exception("Error reading 'Rebar.json' configuration file.");
            }
        }

        protected bool LoadConfigFromCache()
        {
            if (DataUri != null)
            {
                DownloadCache downloadCache = DsaApp.DownloadCache.GetBytes(DataUri);

                if (downloadCache != null)
                {
                    IConfigurationDataSource configurationDataSource = new ConfigurationDataSourceController(new ZipController(new MemoryStream(downloadCache.Content)), DataUri);

                    string rebarConfiguration = configurationDataSource.GetRebarConfiguration();

                    Config = Config.LoadFromJsonStream(new MemoryStream(Encoding.UTF8.GetBytes(rebarConfiguration)));

                    return Config != null;
                }
            }

            return false;
        }

        protected bool LoadConfigFromFile()
        {
            // The path is relative, so it resolves against the current working directory, not the
            // executable's folder.
            using (FileStream stream = File.OpenRead(@".\" + REBAR_CONFIG_FILENAME))
            {
                Config = Config.LoadFromJsonStream(stream);
            }

            return Config != null;
        }
    }
}
