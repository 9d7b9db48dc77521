using LANDETRO.FaxMaker.Common;
using LANDETRO.FaxMaker.Settings.DataLayer;
using LANDETRO.FaxMaker.Settings.DataLayer.DatabaseConnections;

namespace LANDETRO.FaxMaker.WCF.UpdateScheduler.Service
{
    /// <summary>
    /// Helper class for retrieving FaxMaker Configuration Databases.
    /// Do not add database methods in this class. To add database handling methods, create specific Database helper classes
    /// </summary>
    public static class DatabaseManager
    {
        /// <summary>
        /// Returns null when no configuration rules connection exists; callers must handle that
        /// before using the store.
        /// </summary>
        public static IUpdateSettingsData GetUpdateOptionsStore()
        {
            var rulesConnection = FaxMakerConfiguration.GetConfigurationRulesConnection();
            if (rulesConnection == null)
                return null;

            // The store is built from the connection string of the configuration rules database.
            return FactoryDataConnection.GetUpdateSettingsStore(rulesConnection.ConnectionString);
        }
    }
}
