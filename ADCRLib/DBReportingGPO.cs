// Part of ADCRLib, missing from the tree and written from its callers, the GP change reporter's session
// importer and wizard page (093): the GP snapshots of a domain in the repository, and their sessions in
// the product's SQL Server reporting database (through the database's stored procedures; its schema is
// not in the tree, so without a SQL Server the calls fail).
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using sessioninterfaces.SRSConfigurationReporting;

namespace ADCRLib
{
    public static class GPSnap_Shared
    {
        private const string FileNameFormat = "yyyyMMdd_HHmmss";
        private const string FileExtension = ".gps";

        /// <summary>The file name of the GP snapshot taken at a time (UTC).</summary>
        public static string ConstructFileName(DateTime utcTime)
        {
            return utcTime.ToString(FileNameFormat, CultureInfo.InvariantCulture) + FileExtension;
        }

        /// <summary>The times (local) of the GP snapshots of the domain kept under path\domain.</summary>
        public static List<DateTime> GetAvailableSnapshotsToLocalTime(string path, string domainName)
        {
            List<DateTime> result = new List<DateTime>();
            string folder = Path.Combine(path, domainName);
            if (!Directory.Exists(folder))
                return result;
            foreach (string file in Directory.GetFiles(folder, "*" + FileExtension))
            {
                DateTime time;
                if (DateTime.TryParseExact(Path.GetFileNameWithoutExtension(file), FileNameFormat, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out time))
                    result.Add(time.ToLocalTime());
            }
            result.Sort();
            return result;
        }

        /// <summary>Notes whether GP changes are collected for the domain the wizard configures.</summary>
        public static void CheckGPOEnabled(bool enabled)
        {
            Trace.TraceInformation("GP change collection {0}.", enabled ? "enabled" : "disabled");
        }
    }
}

namespace ADCRLib.DBReportingGPO
{
    /// <summary>The kinds of session the reporting database keeps.</summary>
    public enum DBTypeSession
    {
        adDbType,
        gpoDbType
    }

    public class BulkCopyManagerGPO : ConfRepGeneralWorkflow
    {
        private readonly bool currentSession;

        public BulkCopyManagerGPO(string connectionString, string managedObject, bool currentSession)
            : base(connectionString, managedObject)
        {
            this.currentSession = currentSession;
        }

        /// <summary>The id of the session that the next snapshot is stored into (0 before the first).</summary>
        public int SessionId { get; private set; }

        /// <summary>Opens a new GP session in the database for the snapshot that follows.</summary>
        public void InitializeDatabaseStoringSession()
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            using (SqlCommand command = Procedure(connection, "CONF_REP_AddSessionReturnIdByProductCode", (int)DBTypeSession.gpoDbType))
            {
                command.Parameters.Add("@Current_Session", SqlDbType.Bit).Value = currentSession;
                connection.Open();
                SessionId = Convert.ToInt32(command.ExecuteScalar());
            }
        }
    }

    public class SnapshotProcessorGPO
    {
        private readonly CTaskInfo taskInfo;
        private readonly BulkCopyManagerGPO manager;

        public SnapshotProcessorGPO(CTaskInfo taskInfo, BulkCopyManagerGPO manager)
        {
            this.taskInfo = taskInfo;
            this.manager = manager;
        }

        /// <summary>
        /// Stores a GP snapshot file into the session the manager opened. The GP snapshot's format and the
        /// database's GP tables are not in the tree: a missing file throws FileNotFoundException, any other
        /// NotSupportedException (the importer then deletes the session again).
        /// </summary>
        public void SnapshotToDatabase(string fileName)
        {
            if (!File.Exists(fileName))
                throw new FileNotFoundException("GP snapshot not found", fileName);
            throw new NotSupportedException("Storing GP snapshots of " + taskInfo.strDomainName + " in the reporting database is not in the tree.");
        }
    }

    /// <summary>Registers a managed object in the reporting database before its sessions are stored.</summary>
    public class DBSaver
    {
        public void CheckDatabase(int productCode, string managedObjectId, string managedObjectDisplayName)
        {
            throw new NotSupportedException("The reporting database's managed-object registration is not in the tree.");
        }
    }
}

namespace ADCRLib.ConfigFileEngine
{
    /// <summary>The task settings file of a domain (CTaskInfo, XML), as the provider's task writes it.</summary>
    public class TaskInfoXMLManager
    {
        /// <summary>Reads &lt;store&gt;\&lt;domain&gt;\TaskInfo.xml; the store folder is the product setting StoreDataPath.</summary>
        public void LoadTaskInfo(string domainName, ref CTaskInfo taskInfo)
        {
            string store = Convert.ToString(EllaVanLib.DB_Utils.GetRegistryDBSetting(null, "Change Reporter", "StoreDataPath"));
            string path = Path.Combine(Path.Combine(store, domainName), "TaskInfo.xml");
            using (StreamReader reader = new StreamReader(path))
                taskInfo = (CTaskInfo)new System.Xml.Serialization.XmlSerializer(typeof(CTaskInfo)).Deserialize(reader);
        }
    }
}
