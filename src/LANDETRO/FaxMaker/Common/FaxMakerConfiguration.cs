using System.Configuration;

namespace LANDETRO.FaxMaker.Common
{
    public static class FaxMakerConfiguration
    {
        /// <summary>
        /// The "ConfigurationRules" connection of the program's config file, or null when there is none.
        /// </summary>
        public static ConnectionStringSettings GetConfigurationRulesConnection()
        {
            return ConfigurationManager.ConnectionStrings["ConfigurationRules"];
        }
    }
}
