/*
 * Reads one appSettings entry, returning string.Empty when the key is missing or its value is
 * empty, so callers cannot tell the two apart.
 */
using System.Configuration;


namespace DalvaVan.eID.NextGenConnectedProgram.CredentialValidation.Client.configuration
{
    public static class AppSettingLoader
    {
        public static string GetAppSetting(Configuration config, string key)
        {
            KeyValueConfigurationElement elem = config.AppSettings.Settings[key];
            if (elem != null)
            {
                var value = elem.Value;
                if (!string.IsNullOrEmpty(value)) return value;
            }
            return string.Empty;
        }
    }
}
