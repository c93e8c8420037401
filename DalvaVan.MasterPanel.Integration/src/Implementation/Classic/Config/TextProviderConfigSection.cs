using System.Configuration;

namespace DalvaVan.MasterPanel.Integration.Implementation.Classic.Config
{
    /// <summary>
    /// Class representing the application configuration section that configures the TextProvider ie configuration 
    /// properties that tell it where to find translation files
    /// </summary>
    public class TextProviderConfigSection : ConfigurationSection
    {
        /// <summary>
        /// The path that is expected to resolve to the <see cref="TextProviderConfigSection"/> entry in configuration file
        /// </summary>
        public static string ExpectedPath = "textProviderConfigSection/textProviderConfig";

        /// <summary>
        /// Gets or sets the root path for the TexProvider files
        /// </summary>
        [ConfigurationProperty("rootFolder", IsRequired = true, IsDefaultCollection = false, IsKey = true)]
        public string RootFolder
        {
            get { return (string)this["rootFolder"]; }
            set { this["rootFolder"] = value; }
        }
    }
}
