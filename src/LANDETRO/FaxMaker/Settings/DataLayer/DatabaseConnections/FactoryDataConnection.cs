/*
 * Chooses the settings store: any connection string yields an SQLite-backed store, opened at once.
 */
namespace LANDETRO.FaxMaker.Settings.DataLayer.DatabaseConnections
{
    public static class FactoryDataConnection
    {
        public static IUpdateSettingsData GetUpdateSettingsStore(string connectionString)
        {
            return new SqliteUpdateSettingsStore(connectionString);
        }
    }
}
