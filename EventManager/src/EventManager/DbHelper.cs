/*
 * Reads per-profile database tuning values from the registry, builds a SQL Server connection
 * string from the supplied reporting settings, and runs two maintenance stored procedures against
 * that database. The constructor stores the profile name and settings and then calls RefreshData,
 * so the properties reflect registry values from construction onward. RefreshData caches a
 * connection string, but ShrinkDb and DeleteOldEvents build a fresh one from the current
 * SqlSettings on each call. A new SqlSettings therefore affects them at once, while
 * ConnectionString changes only after another RefreshData.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using System.Linq;
using ELMLib.Helpers;
using System.Diagnostics;
using Microsoft.Win32;

namespace EventManager
{
    /// <summary>
    /// Represents registry accessors required for events and sessions importers and DB-related operations.
    /// </summary>
    public class DbHelper
    {
        /// <summary>
        /// The first three values are overwritten by every RefreshData, which falls back to these
        /// same numbers and writes them to the registry when the stored value is 0.
        /// </summary>
        private int dataBase_bulkTimeout = 900;
        private int dataBase_bulkSize = 4000;
        private int dataBase_DeadLockErrorCount = 5;
        /// <summary>
        /// Chunk size, delete flag and retention days keep their previous values if the database
        /// settings key is absent. The -1 retention value makes DeleteOldEvents do nothing.
        /// </summary>
        private int dataBase_CollectorChunkSize = 50000;
        private bool dataBase_DeleteEventLogAfterStore;
        private int dataBase_DeleteEventDaysAfterStore = -1;
        private ELMLib.Configuration.SQLReportingSettings m_SQLConnectSettings;
        private readonly string profileSettingsName;
        /// <summary>
        /// Cached by RefreshData and exposed through ConnectionString; the maintenance methods do
        /// not read it.
        /// </summary>
        private string connectionString;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="DbHelper"/> class.
        /// </summary>
        public DbHelper(string profile, ELMLib.Configuration.SQLReportingSettings sqlSettings)
        {
            profileSettingsName = profile;
            m_SQLConnectSettings = sqlSettings;
            // Must run after m_SQLConnectSettings is assigned, because RefreshData builds the
            // connection string from it.
            RefreshData();
        }

        public int BulkCopyTimeout { get { return this.dataBase_bulkTimeout; } }

        public int BatchSize { get { return this.dataBase_bulkSize; } }

        /// <summary>
        /// Gets the deadlock error count.
        /// </summary>
        /// <value>The dead lock error count.</value>
        public int DeadLockErrorCount { get { return this.dataBase_DeadLockErrorCount; } }

        public string ConnectionString { get { return this.connectionString; } }

        /// <summary>
        /// Gets/sets a value whether to delete old events in DB or not.
        /// </summary>
        /// <value>true - if need to delete; otherwise, false.</value>
        public bool DeleteOldRecs
        {
            get { return this.dataBase_DeleteEventLogAfterStore; }
            set { this.dataBase_DeleteEventLogAfterStore = value; }
        }
        /// <summary>
        /// Gets/sets number of days to store event in DB.
        /// </summary>
        /// <value>old events will be deleted after the specified time.</value>
        public int StoreRecDays
        {
            get { return this.dataBase_DeleteEventDaysAfterStore; }
            set { this.dataBase_DeleteEventDaysAfterStore = value; }
        }
        /// <summary>
        /// Gets/sets a high size of events block processed by SQL-reporter.
        /// </summary>
        /// <value>exporting events chunk size.</value>
        public int StoreRecBlockSize
        {
            get { return this.dataBase_CollectorChunkSize; }
            set { this.dataBase_CollectorChunkSize = value; }
        }

        /// <summary>
        /// Gets/sets a SQL connection settings.
        /// </summary>
        public ELMLib.Configuration.SQLReportingSettings SqlSettings
        {
            get { return this.m_SQLConnectSettings; }
            set { this.m_SQLConnectSettings = value; }
        }

        /// <summary>
        /// Refreshes all the data required for import/store data operations from SQL OPM registy.
        /// </summary>
        public void RefreshData()
        {
            connectionString = GetConnectionString();

            // Passes true when the process runs as 64-bit.
            using (RegistryKey regImporterSettings =
                RegistryHelper.GetOrCreateImporterSettingsRegistryKey(IntPtr.Size == 8, profileSettingsName))
            {
                // A missing value yields the default 0, which triggers the fallback below. A value
                // stored as a non-integer registry type makes the cast throw InvalidCastException.
                this.dataBase_bulkTimeout = (int)regImporterSettings.GetValue(RegistryHelper.Collector_BulkInsertTimeout, 0);
                // Only 0 is treated as unset, so negative values pass through unchanged. Writing
                // the default back means the next refresh reads 900 instead of warning again.
                if (this.dataBase_bulkTimeout == 0)
                {
                    Trace.TraceWarning("Will set default value (900) because it is set improperly in registry.");
                    this.dataBase_bulkTimeout = 900;
                    regImporterSettings.SetValue(RegistryHelper.Collector_BulkInsertTimeout, this.dataBase_bulkTimeout);

                }
                this.dataBase_bulkSize = (int)regImporterSettings.GetValue(RegistryHelper.Collector_BulkInsertBatchSize, 0);
                if (this.dataBase_bulkSize == 0)
                {
                    Trace.TraceWarning("Will set default value (4000) because it is set improperly in registry.");
                    this.dataBase_bulkSize = 4000;
                    regImporterSettings.SetValue(RegistryHelper.Collector_BulkInsertBatchSize, this.dataBase_bulkSize);
                }
                this.dataBase_DeadLockErrorCount = (int)regImporterSettings.GetValue(RegistryHelper.Collector_DeadLockErrors, 0);
                if (this.dataBase_DeadLockErrorCount == 0)
                {
                    Trace.TraceWarning("Will set default value (5) because it is set improperly in registry.");
                    this.dataBase_DeadLockErrorCount = 5;
                    regImporterSettings.SetValue(RegistryHelper.Collector_DeadLockErrors, this.dataBase_DeadLockErrorCount);
                }
            }

            using (Microsoft.Win32.RegistryKey mainSettingsRegKey =
                RegistryHelper.GetDatabaseSettingsRegistryKey(IntPtr.Size == 8, profileSettingsName))
            {
                // When this key does not exist, the three fields below keep whatever values they
                // already had.
                if (mainSettingsRegKey != null)
                {
                    // Convert accepts both numeric and string registry values. The defaults 1 and
                    // 14 enable deletion of events older than 14 days when these values are
                    // missing.
                    this.dataBase_DeleteEventLogAfterStore = Convert.ToBoolean(mainSettingsRegKey.GetValue(RegistryHelper.DataBase_DeleteAfterStore, 1));
                    this.dataBase_DeleteEventDaysAfterStore = Convert.ToInt32(mainSettingsRegKey.GetValue(RegistryHelper.DataBase_DaysAfterStore, 14));
                    this.dataBase_CollectorChunkSize = Convert.ToInt32(mainSettingsRegKey.GetValue(RegistryHelper.Collector_BlockSize, 50000));
                }
            }
        }

        /// <summary>
        /// Shrinks events DB.
        /// </summary>
        public void ShrinkDb()
        {
            using (SqlConnection conn = new SqlConnection(GetConnectionString()))
            {
                conn.Open();
                using (SqlCommand cmd = new SqlCommand("usp_ShrinkLog", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    // 86400 seconds is 24 hours, allowing a long-running shrink to finish before
                    // the command times out.
                    cmd.CommandTimeout = 86400;

                    cmd.ExecuteNonQuery();

                    Trace.TraceInformation("DB log sucessfully shrinked.");
                }
            }
        }

        /// <summary>
        /// Deletes old events from DB.
        /// </summary>
        public void DeleteOldEvents()
        {
            // Both conditions must hold: the flag must be on, and -1 days keeps events
            // indefinitely even when the flag is set.
            if (DeleteOldRecs && StoreRecDays != -1)
            {
                using (SqlConnection conn = new SqlConnection(GetConnectionString()))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand("usp_DeleteOldEvents", conn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        // 172800 seconds is 48 hours, since a large delete can run far longer than
                        // the 60-second connect timeout.
                        cmd.CommandTimeout = 172800;

                        cmd.Parameters.Add(new SqlParameter("@date", System.Data.SqlDbType.DateTime));
                        SqlParameter deletedRecords = new SqlParameter("@deletedRecords", System.Data.SqlDbType.Int);
                        // The reported count is whatever the procedure returns through RETURN, and
                        // it is only available after ExecuteNonQuery completes.
                        deletedRecords.Direction = System.Data.ParameterDirection.ReturnValue;
                        cmd.Parameters.Add(deletedRecords);

                        // The cutoff is computed in local time and then converted to UTC. For
                        // example, with StoreRecDays = 14, the cutoff is 14 days before now,
                        // expressed in UTC.
                        cmd.Parameters["@date"].Value = DateTime.Now.AddDays(-1 * StoreRecDays).ToUniversalTime();

                        cmd.ExecuteNonQuery();

                        Trace.TraceInformation("usp_DeleteOldEvents: Removed {0} records", deletedRecords.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the connection string.
        /// </summary>
        /// <returns>ADO.Net compatible connection string.</returns>
        private string GetConnectionString()
        {
            // Every call builds a new string from the current m_SQLConnectSettings, so changes to
            // SqlSettings take effect on the next connection.
            SqlConnectionStringBuilder connectionStr = new SqlConnectionStringBuilder();
            // With integrated security on, SqlClient ignores the user ID and password set below.
            connectionStr.IntegratedSecurity = m_SQLConnectSettings.IsIntegratedSecurityEnabled;
            connectionStr.UserID = m_SQLConnectSettings.User;
            connectionStr.Password = m_SQLConnectSettings.Password;
            connectionStr.DataSource = m_SQLConnectSettings.SQLServer;
            connectionStr.InitialCatalog = m_SQLConnectSettings.DataBase;
            // 60 seconds covers opening the connection only; each command sets its own execution
            // timeout.
            connectionStr.ConnectTimeout = 60;
            connectionStr.ApplicationName = MessageTexts.AppProductName();
            return connectionStr.ConnectionString;
        }
    }
}
