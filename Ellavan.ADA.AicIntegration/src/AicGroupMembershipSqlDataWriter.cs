/*
 * Reads and writes AIC host and group membership data in a SQL Server database over one
 * SqlConnection kept by the instance. Open builds the connection string from the
 * AicConnectionSettings, traces it and opens the connection. GetHosts, DeleteHost and Insert then
 * run their queries on that connection through SqlCommandCreator, each with its own
 * CancellationTokenSource and the settings' ConnectTimeout. Insert turns the membership list into
 * a DataTable and sends it as one parameter, together with the host name and scan time. Open must
 * come before the query methods, since Connection is null until then; Dispose closes and disposes
 * it.
 */
using System;
using System.Collections.Generic;
using Ellavan.ADA.Common.Logging;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Threading;

namespace Ellavan.ADA.AicIntegration
{
    /// <summary>
    /// Writes group membership snapshot to database
    /// </summary>
    internal class AicGroupMembershipSqlDataWriter: IAicGroupMembershipSqlDataWriter, IDisposable
    {
        /// <summary>
        /// Null until Open runs; each Open assigns a new connection here, and Close and Dispose act
        /// on whichever one is current.
        /// </summary>
        private SqlConnection _conn;
        private readonly AicConnectionSettings _aicConnSettings;

        public AicGroupMembershipSqlDataWriter(AicConnectionSettings aicConnSettings)
        {
            _aicConnSettings = aicConnSettings;
        }

        private SqlConnection Connection
        {
            get
            {
                return _conn;
            }
        }

        private void SetSqlConnection(SqlConnection connection)
        {
            _conn = connection;
        }

        private AicConnectionSettings ConnectionSettings
        {
            get
            {
                return _aicConnSettings;
            }
        }

        /// <summary>
        /// The settings' ConnectTimeout, passed as the timeout argument to every SqlCommandCreator
        /// call below.
        /// </summary>
        private int Timeout => ConnectionSettings.ConnectTimeout;

        /// <summary>
        /// Built from the settings on every read, so TraceConnectionString and Open each build it
        /// afresh.
        /// </summary>
        private string ConnectionString => SqlConnectionCreator.Create(ConnectionSettings);

        /// <summary>
        /// Opens connection
        /// </summary>
        public void Open()
        {
            // Tracing comes first so the target database is logged even when opening the
            // connection then throws.
            TraceConnectionString();

            SetSqlConnection(new SqlConnection(ConnectionString));
            Connection.Open();
        }

        /// <summary>
        /// Closes connection
        /// </summary>
        public void Close()
        {
            // Lets Close be called before Open without a null dereference.
            if (Connection == null)
            {
                return;
            }

            Connection.Close();
        }

        public void Dispose()
        {
            Close();
            // The null-conditional covers an instance that was never opened; Close runs first so
            // an open connection is closed before disposal.
            Connection?.Dispose();
        }

        public IEnumerable<AicHostData> GetHosts()
        {
            List<AicHostData> hosts = new List<AicHostData>();
            CancellationTokenSource cts = new CancellationTokenSource();

            // All rows are copied into the list inside the using block, so the reader is disposed
            // before the caller sees any host.
            using (SqlDataReader reader = SqlCommandCreator.DoAsyncExecuteReader(Connection, Queries.Queries.sqlGetHosts, Timeout, cts, null))
            {
                while (reader.Read())
                {
                    hosts.Add(CreateHostData(reader));
                }
            }

            return hosts;
        }

        public void DeleteHost(string hostName)
        {
            CancellationTokenSource cts = new CancellationTokenSource();

            // Both DeleteHost and Insert send IsPMEnabled as the text "0"; HostName is sent as
            // NText too.
            SqlParameter isPMEnabledParam = SqlCommandCreator.CreateParameter("@IsPMEnabled", SqlDbType.NText, "0");
            SqlParameter hostNameParam = SqlCommandCreator.CreateParameter("@HostName", SqlDbType.NText, hostName);
            SqlParameter[] sqlParameters = { isPMEnabledParam, hostNameParam };

            SqlCommandCreator.DoAsyncExecuteNonQuery(Connection, Queries.Queries.sqlDeleteHostFromDatabase, Timeout, cts, sqlParameters);
        }

        private AicHostData CreateHostData(SqlDataReader reader)
        {
            // The as-cast yields null for a database NULL instead of throwing, unlike the direct
            // cast for LastScanTime, which needs a non-null date value.
            string hostName = reader[Constants.HostName] as string;
            // SpecifyKind only relabels the value as UTC without shifting it, e.g. a stored 10:00
            // becomes 10:00 UTC.
            DateTime scanTime = DateTime.SpecifyKind((DateTime)reader[Constants.LastScanTime],DateTimeKind.Utc);
            string scanType = reader[Constants.ScanType] as string;

            return new AicHostData
            {
                HostName = hostName,
                ScanTime = scanTime,
                ScanType = scanType
            };
        }

        public void Insert(AicGroupMembershipData groupMembershipData)
        {
            // One row per membership; an empty AicGroupMembership list still sends an empty table.
            DataTable memberships = CreateGroupMembershipDataTable();

            foreach (AicGroupMembership item in groupMembershipData.AicGroupMembership)
            {
                PopulateGroupMembershipDataTable(memberships, item);
            }

            CancellationTokenSource cts = new CancellationTokenSource();

            SqlParameter isPMEnabledParam = SqlCommandCreator.CreateParameter("@IsPMEnabled", SqlDbType.NText, "0");
            SqlParameter hostNameParam = SqlCommandCreator.CreateParameter("@HostName", SqlDbType.NText, groupMembershipData.HostName);
            SqlParameter scanTimeParam = SqlCommandCreator.CreateParameter("@ScanTime", SqlDbType.DateTime, groupMembershipData.ScanTime);
            // A DataTable with SqlDbType.Structured is sent as a table-valued parameter, and
            // SqlClient passes its columns in order, so the column order built in
            // CreateGroupMembershipDataTable is what the query receives.
            SqlParameter membershipsParam = SqlCommandCreator.CreateParameter("@Memberships", SqlDbType.Structured, memberships);
            SqlParameter[] sqlParameters = { isPMEnabledParam, hostNameParam, scanTimeParam, membershipsParam };

            SqlCommandCreator.DoAsyncExecuteNonQuery(Connection, Queries.Queries.sqlLoadDataToDatabase, Timeout, cts, sqlParameters);
        }

        private void TraceConnectionString()
        {
            Trace.TraceInformation(@"Trying to connect: database {0}, {1}", ConnectionSettings.ReportingSettings.Database, SqlConnectionCreator.TraceSqlConnection(ConnectionString));
        }

        private static DataTable CreateGroupMembershipDataTable()
        {
            // CaseSensitive and the invariant locale keep in-table string comparisons independent
            // of the machine culture.
            DataTable table = new DataTable("tvpGroupMemberships");
            table.CaseSensitive = true;
            table.Locale = System.Globalization.CultureInfo.InvariantCulture;

            DataColumn colGroupName = new DataColumn();
            colGroupName.DataType = typeof(string);
            colGroupName.ColumnName = "GroupName";

            DataColumn colGroupSid = new DataColumn();
            colGroupSid.DataType = typeof(string);
            colGroupSid.ColumnName = "GroupSID";

            DataColumn colMemberName = new DataColumn();
            colMemberName.DataType = typeof(string);
            colMemberName.ColumnName = "MemberName";

            DataColumn colMemberDisplayName = new DataColumn { DataType = typeof(string), ColumnName = "MemberDisplayName" };
            DataColumn colMemberSid = new DataColumn { DataType = typeof(string), ColumnName = "MemberSID" };
            DataColumn colType = new DataColumn { DataType = typeof(int), ColumnName = "MemberType" };
            DataColumn colDisabled = new DataColumn { DataType = typeof(int), ColumnName = "MemberDisabled" };

            // Added order: GroupName, GroupSID, MemberName, MemberDisplayName, MemberSID,
            // MemberType, MemberDisabled; rows are filled by name, but this order is what the
            // table parameter carries.
            table.Columns.Add(colGroupName);
            table.Columns.Add(colGroupSid);
            table.Columns.Add(colMemberName);
            table.Columns.Add(colMemberDisplayName);
            table.Columns.Add(colMemberSid);
            table.Columns.Add(colType);
            table.Columns.Add(colDisabled);

            return table;
        }

        private void PopulateGroupMembershipDataTable(DataTable dataTable, AicGroupMembership groupMembership)
        {
            var row = dataTable.NewRow();

            row["GroupName"] = groupMembership.GroupName;
            row["GroupSID"] = groupMembership.GroupSid;
            row["MemberName"] = groupMembership.MemberName;
            row["MemberSID"] = groupMembership.MemberSid;
            row["MemberType"] = groupMembership.MemberType;
            row["MemberDisabled"] = groupMembership.IsDisabled;

            // The display name alone goes through the empty check in SetMemberDisplayName.
            SetMemberDisplayName(row, "MemberDisplayName", groupMembership.MemberDisplayName);

            dataTable.Rows.Add(row);
        }

        private void SetMemberDisplayName(DataRow row, string columnName, string memberDisplayName)
        {
            string displayName = memberDisplayName;
            // Null or "" stores DBNull, so the column holds NULL rather than an empty string;
            // "Admins" is stored as is.
            if (!string.IsNullOrEmpty(displayName))
            {
                row[columnName] = memberDisplayName;
            }
            else
            {
                row[columnName] = DBNull.Value;
            }
        }

        /// <summary>
        /// Treats two memberships as the same when GroupName and MemberName match ignoring case,
        /// e.g. ("Admins", "svc1") equals ("ADMINS", "SVC1"); SIDs, type and the disabled flag play
        /// no part.
        /// </summary>
        internal class AicGroupMembershipEqualityComparer : IEqualityComparer<AicGroupMembership>
        {
            /// <inheritdoc />
            /// <exception cref="T:System.NullReferenceException">The <paramref name="x" /> parameter or the <paramref name="y" /> parameter are null.</exception>
            public bool Equals(AicGroupMembership x, AicGroupMembership y)
            {
                if (x.GroupName.Equals(y.GroupName, StringComparison.OrdinalIgnoreCase) &&
                    x.MemberName.Equals(y.MemberName, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }

                return false;
            }

            public int GetHashCode(AicGroupMembership obj)
            {
                // Uses the same OrdinalIgnoreCase comparison as Equals so equal items hash alike;
                // a null GroupName or MemberName throws ArgumentNullException here.
                return StringComparer.OrdinalIgnoreCase.GetHashCode(obj.GroupName) ^ StringComparer.OrdinalIgnoreCase.GetHashCode(obj.MemberName);
            }
        }
    }

    /// <summary>
    /// Agent data
    /// </summary>
    internal class AicHostData
    {
        /// <summary>
        /// Agent host name
        /// </summary>
        public string HostName { get; set; }

        /// <summary>
        /// Last scan date/time
        /// </summary>
        public DateTime ScanTime { get; set; }

        /// <summary>
        /// Scan type
        /// </summary>
        public string ScanType { get; set; }
    }
}
