/*
 * Resolves the folder that holds the text provider's translation files by reading
 * TextProviderConfigSection at its expected configuration path on every read of RootFolder, with
 * no caching. A missing section, or an empty or null rootFolder value, falls back to the relative
 * path TextProviderFiles/en.
 */
using System;
using System.Configuration;
using System.IO;
using NLog;

namespace DalvaVan.MasterPanel.Integration.Implementation.Classic.Config
{
    public class TextProviderConfig
    {
        private static readonly ILogger _log = LogManager.GetCurrentClassLogger();

        private static string DefaultPath = Path.Combine("TextProviderFiles", "en");

        /// <summary>
        /// Gets the root path for the TexProvider files
        /// </summary>
        public string RootFolder
        {
            get
            {
                TextProviderConfigSection config = ConfigurationManager.GetSection(TextProviderConfigSection.ExpectedPath) as TextProviderConfigSection;

                // A missing section and a section of another type both come back null from the
                // as-cast, so both take this branch.
                if (config == null)
                {
                    _log.Error($"Unable to retrieve Configuration Section {TextProviderConfigSection.ExpectedPath} - returing {DefaultPath}");
                    return DefaultPath;
                }


                string result = String.IsNullOrEmpty(config.RootFolder) ? DefaultPath : config.RootFolder;

                _log.Info($"Configured RootFolder is {config.RootFolder} - returning {result}");

                return result;
            }
        }
    }
}
