/*
 * Opens an SQLite connection when built and keeps it open for the store's lifetime, reading the
 * update settings from the table's first row and mapping its text columns onto a daily schedule;
 * Dispose closes the connection.
 */
using System;
using Microsoft.Data.Sqlite;
using SchedulingFramework;

namespace LANDETRO.FaxMaker.Settings.DataLayer.DatabaseConnections
{
    /// <summary>
    /// Reads the update settings from the UpdateSettings table (see UpdateSettings.sql).
    /// </summary>
    internal class SqliteUpdateSettingsStore : IUpdateSettingsData
    {
        private readonly SqliteConnection _connection;

        public SqliteUpdateSettingsStore(string connectionString)
        {
            _connection = new SqliteConnection(connectionString);
            // Opening here makes a bad connection string fail when the store is created, not at
            // the first read.
            _connection.Open();
        }

        public UpdatesConfiguration GetUpdateSettings()
        {
            using (var command = new SqliteCommand("SELECT AutoUpdates, Frequency, Time FROM UpdateSettings", _connection))
            using (var reader = command.ExecuteReader())
            {
                // Only the first row is read; any further rows are ignored.
                reader.Read();

                // The frequency text must match an enum name exactly, such as 'Daily'; the time
                // parses from text, so '14:30:00' gives 14 h 30 min.
                return new UpdatesConfiguration()
                {
                    AutoUpdates = reader.GetBoolean(0),
                    Occurrence = new ScheduleDefinition()
                    {
                        Frequency = Enum.Parse<ScheduleDefinition.FrequencyType>(reader.GetString(1)),
                        Time = TimeSpan.Parse(reader.GetString(2))
                    }
                };
            }
        }

        public void Dispose()
        {
            _connection.Dispose();
        }
    }
}
