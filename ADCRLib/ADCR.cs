// Part of ADCRLib, missing from the tree and written from its caller, the AD change reporter's provider
// (027): its page's restore-wizard block and advanced options, the per-domain settings it writes, the
// domain's omit store list, its web code and alert names, and the AD snapshots of a domain and their
// sessions in the product's SQL Server reporting database (its schema is not in the tree: without a SQL
// Server the calls fail). 011 Ellavan.ADA.Common holds later forms of RegistryMethods, RegistryKeys,
// ADSnapshot and ADSnaps_Shared_functions; the snapshot names here are the ones 011 writes.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.DirectoryServices;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using ADCRLib.DBReportingGPO;
using EllaVanLib;
using sessioninterfaces;
using sessioninterfaces.SRSConfigurationReporting;

namespace ADCRLib
{
    /// <summary>The wizards of the AD change reporter's wizard program.</summary>
    public enum WizardType
    {
        Audit,
        Restore
    }

    public static partial class ResourceEx
    {
        /// <summary>The AD change reporter's code on the product's web pages.</summary>
        public static string Adcr { get { return "ADCR"; } }
        public static string AlertName { get { return "Alert"; } }
        public static string MultipleAlertName { get { return "Alerts"; } }
        public static string FilterName { get { return "Filter"; } }
        public static string MultipleFilterName { get { return "Filters"; } }
    }

    /// <summary>The AD snapshots of a domain in the repository: &lt;store&gt;\&lt;domain&gt;\snapshot_&lt;UTC time&gt;.snp.</summary>
    public static class ADSnapshot
    {
        public const string SNAPSHOT_PREFIX = "snapshot_";
        public const string SnapshotFileExtension = "snp";

        public static string ConstructFileName(DateTime timeOfSnapshot)
        {
            return SNAPSHOT_PREFIX + AD_Utils.ConstructFileName(timeOfSnapshot) + "." + SnapshotFileExtension;
        }
    }

    public static partial class CommonSharedFunctions
    {
        /// <summary>The Directory Service object of the domain's forest, which holds its tombstone lifetime.</summary>
        private static DirectoryEntry DirectoryService(string domainName)
        {
            using (DirectoryEntry rootDse = new DirectoryEntry("LDAP://" + domainName + "/RootDSE"))
            {
                string configuration = Convert.ToString(rootDse.Properties["configurationNamingContext"].Value);
                return new DirectoryEntry("LDAP://" + domainName + "/CN=Directory Service,CN=Windows NT,CN=Services," + configuration);
            }
        }

        /// <summary>The domain's tombstone lifetime in days; -1 when it can't be read.</summary>
        public static int GetTombStoneLifeTime(string domainName)
        {
            try
            {
                using (DirectoryEntry service = DirectoryService(domainName))
                {
                    object value = service.Properties["tombstoneLifetime"].Value;
                    return value == null ? -1 : Convert.ToInt32(value);
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError("The tombstone lifetime of {0} could not be read: {1}", domainName, ex.Message);
                return -1;
            }
        }

        /// <summary>Sets the domain's tombstone lifetime (days); throws when it can't be written.</summary>
        public static void SetTombStoneLifeTime(int days, string domainName)
        {
            using (DirectoryEntry service = DirectoryService(domainName))
            {
                service.Properties["tombstoneLifetime"].Value = days;
                service.CommitChanges();
            }
        }
    }

    /// <summary>What the quick report of two AD snapshots is made for (027 QuickReportUserControl).</summary>
    public class ReportData
    {
        public eSessionProvider provider;
        /// <summary>The domain (its display name).</summary>
        public string DCname;
    }

    /// <summary>The snapshots a quick report over a period compares (027 QuickReportUserControl).</summary>
    public static class ADHocReportingSupport
    {
        /// <summary>The latest snapshot taken at or before time; DateTime.MinValue when none.</summary>
        public static DateTime FromSession(List<DateTime> sessions, DateTime time)
        {
            return LatestUpTo(sessions, time);
        }

        /// <summary>The latest snapshot taken at or before time; DateTime.MinValue when none.</summary>
        public static DateTime ToSession(List<DateTime> sessions, DateTime time)
        {
            return LatestUpTo(sessions, time);
        }

        private static DateTime LatestUpTo(List<DateTime> sessions, DateTime time)
        {
            DateTime result = DateTime.MinValue;
            foreach (DateTime session in sessions)
                if (session <= time && session > result)
                    result = session;
            return result;
        }
    }

    public static class ADSnaps_Shared_functions
    {
        /// <summary>The times (local) of the domain's snapshots kept under path\domain, oldest first.</summary>
        public static List<DateTime> GetAvailableSnapshotsToLocalTime(string path, string domainName)
        {
            return GetAvailableSnapshots(path, domainName).ConvertAll(t => t.ToLocalTime());
        }

        /// <summary>The times (UTC) of the domain's snapshots kept under path\domain, oldest first.</summary>
        public static List<DateTime> GetAvailableSnapshots(string path, string domainName)
        {
            List<DateTime> result = new List<DateTime>();
            string folder = Path.Combine(path, domainName);
            if (!Directory.Exists(folder))
                return result;
            string format = Ellavan.Common.Services.Time.DateTimeFunctions.UnderscoreDateTimeFormatWithoutMs;
            foreach (string file in Directory.GetFiles(folder, ADSnapshot.SNAPSHOT_PREFIX + "*." + ADSnapshot.SnapshotFileExtension))
            {
                string name = Path.GetFileNameWithoutExtension(file).Substring(ADSnapshot.SNAPSHOT_PREFIX.Length);
                DateTime time;
                if (DateTime.TryParseExact(name, format, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out time))
                    result.Add(time);
            }
            result.Sort();
            return result;
        }
    }
}

namespace ADCRLib.EllaVanRegistry
{
    public enum RegistryKeys
    {
        /// <summary>The domain's omit store list changed: the engine fills its store again.</summary>
        NeedsRepopulated
    }

    public static class RegistryMethods
    {
        /// <summary>Writes a number setting of the managed object: HKLM\SOFTWARE\Ellavan\&lt;productCode&gt;\&lt;managedObject&gt;[\subNode], keyName = keyValue.</summary>
        public static void SetRegistryKey(string managedObject, string subNode, string productCode, string keyName, string keyValue)
        {
            DB_Utils.SetRegistryDBSetting(subNode, Path.Combine(productCode, managedObject), keyName, Convert.ToInt32(keyValue));
        }
    }
}

namespace ADCRLib.EllaVanLists
{
    public static class EllaVanListsFunctions
    {
        /// <summary>The schema naming context, as the omit store list names it.</summary>
        public const string SchemaStore = "CN=Schema";

        /// <summary>The domain's omit store list: the directory stores whose changes are not kept, one a line.</summary>
        public static string OmitStoreListPath(string domainName)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "EllaVan", "ADCR", domainName, "OmitStoreList.txt");
        }

        /// <summary>Keeps the schema's changes (collectSchema) or leaves them out of the domain's store.</summary>
        public static void ModifyOmitStoreListForSchema(string domainName, bool collectSchema)
        {
            string path = OmitStoreListPath(domainName);
            List<string> lines = File.Exists(path) ? new List<string>(File.ReadAllLines(path)) : new List<string>();
            lines.RemoveAll(l => string.Equals(l.Trim(), SchemaStore, StringComparison.OrdinalIgnoreCase));
            if (!collectSchema)
                lines.Add(SchemaStore);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllLines(path, lines.ToArray());
        }
    }
}

namespace ADCRLib.Controls.ProviderPageContols
{
    public class RestoreWizardUserControl : ActionBlockUserControl
    {
        public delegate void RunRwButtonClicked();
        public event RunRwButtonClicked RunRwButtonClickedEvent;

        public RestoreWizardUserControl() : base("Restore deleted or changed directory objects.", "Run Restore Wizard")
        {
            ActionButton.Click += delegate { if (RunRwButtonClickedEvent != null) RunRwButtonClickedEvent(); };
        }
    }
}

namespace ADCRLib.Controls.AdvancedFormControls
{
    /// <summary>The AD change reporter's advanced options (027): what it collects, and the SCOM integration.</summary>
    public class AdvancedADCRUserControl : UserControl
    {
        private readonly CheckBox configurationCheckBox = new CheckBox { Text = "Collect the configuration partition's changes", Location = new Point(8, 8), AutoSize = true };
        private readonly CheckBox schemaCheckBox = new CheckBox { Text = "Collect the schema's changes", Location = new Point(8, 32), AutoSize = true };
        private readonly CheckBox scomCheckBox = new CheckBox { Text = "Integrate with System Center Operations Manager", Location = new Point(8, 56), AutoSize = true };

        public AdvancedADCRUserControl(bool collectConfiguration, bool collectSchema, bool scomIntegration)
        {
            configurationCheckBox.Checked = collectConfiguration;
            schemaCheckBox.Checked = collectSchema;
            scomCheckBox.Checked = scomIntegration;
            Size = new Size(360, 90);
            Controls.AddRange(new Control[] { configurationCheckBox, schemaCheckBox, scomCheckBox });
        }

        public bool bCollectConfiguration { get { return configurationCheckBox.Checked; } }
        public bool bCollectSchema { get { return schemaCheckBox.Checked; } }
        public bool bSCOMIntegration { get { return scomCheckBox.Checked; } }
    }
}

namespace ADCRLib.DBReporting
{
    /// <summary>The AD sessions of a domain in the reporting database (027 session importer).</summary>
    public class BulkCopyManager : ConfRepGeneralWorkflow
    {
        private readonly bool currentSession;

        public BulkCopyManager(string connectionString, string managedObject, bool currentSession)
            : base(connectionString, managedObject)
        {
            this.currentSession = currentSession;
        }

        /// <summary>The id of the session that the next snapshot is stored into (0 before the first).</summary>
        public int SessionId { get; private set; }

        /// <summary>Opens a new AD session in the database for the snapshot that follows.</summary>
        public void InitializeDatabaseStoringSession()
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            using (SqlCommand command = Procedure(connection, "CONF_REP_AddSessionReturnIdByProductCode", (int)DBTypeSession.adDbType))
            {
                command.Parameters.Add("@Current_Session", SqlDbType.Bit).Value = currentSession;
                connection.Open();
                SessionId = Convert.ToInt32(command.ExecuteScalar());
            }
        }
    }

    public class SnapshotProcessor
    {
        private readonly CTaskInfo taskInfo;
        private readonly BulkCopyManager manager;

        public SnapshotProcessor(CTaskInfo taskInfo, BulkCopyManager manager)
        {
            this.taskInfo = taskInfo;
            this.manager = manager;
        }

        /// <summary>
        /// Stores an AD snapshot file into the session the manager opened. The snapshot's format and the
        /// database's AD tables are not in the tree: a missing file throws FileNotFoundException, any other
        /// NotSupportedException (the importer then deletes the session again).
        /// </summary>
        public void SnapshotToDatabase(string fileName)
        {
            if (!File.Exists(fileName))
                throw new FileNotFoundException("AD snapshot not found", fileName);
            throw new NotSupportedException("Storing AD snapshots of " + taskInfo.strDomainName + " in the reporting database is not in the tree.");
        }
    }
}
