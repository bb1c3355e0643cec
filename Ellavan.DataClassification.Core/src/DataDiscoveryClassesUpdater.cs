/*
 * Sends the full list of classifier classes to the database in one call to the sp_addDdcClasses
 * stored procedure. UpdateClasses packs the classes into a two-column DataTable and passes it as
 * the structured parameter @classes. An empty list skips the call altogether.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using Ellavan.CommonAPI.Interfaces;
using Ellavan.DataClassification.Configuration;
using Ellavan.DataClassification.Interfaces;

namespace Ellavan.DataClassification.Core
{
    internal class DataDiscoveryClassesUpdater
    {
        private readonly string QueryUpdateClasses = @"sp_addDdcClasses";

        private DataDiscoveryConfiguration configuration;
        private ICancellationSource cancellationSource;
        private SqlConnection connection;
        private readonly ILogWriter logWriter;

        public DataDiscoveryClassesUpdater(DataDiscoveryConfiguration configuration, ICancellationSource cancellationSource, SqlConnection connection, ILogWriter logWriter)
        {
            this.Configuration = configuration;
            this.CancellationSource = cancellationSource;
            this.Connection = connection;
            this.logWriter = logWriter;
        }

        private DataDiscoveryConfiguration Configuration
        {
            get => this.configuration;
            set => this.configuration = value;
        }

        private ICancellationSource CancellationSource
        {
            get => this.cancellationSource;
            set => this.cancellationSource = value;
        }

        private SqlConnection Connection
        {
            get => this.connection;
            set => this.connection = value;
        }

        private ILogWriter LogWriter => this.logWriter;

        public void UpdateClasses(IEnumerable<DataClassificationClass> classes)
        {
            // ToList lets Any and the later row building enumerate the source only once; the
            // reassignment hands that list on to CreateDataTable.
            classes = classes.ToList();
            // With no classes there is no log entry and no database round trip.
            if (!classes.Any())
                return;

            this.LogWriter.TraceInformation("Updating data classificator classes.");
            using (SqlCommandCreator cmdCreator = new SqlCommandCreator())
            {
                var command = cmdCreator.Create(this.Connection, QueryUpdateClasses, this.Configuration.CoreConfiguration.MatchingSettings.SqlCommandTimeout);
                // CommandType is StoredProcedure and the command text the bare procedure name, so
                // the server gives the table-valued parameter its type from the procedure.
                command.CommandType = CommandType.StoredProcedure;
                SqlCommandCreator.AddSqlParameter(command, "@classes", SqlDbType.Structured, CreateDataTable(classes));
                // No result from the procedure is read; the call only runs it.
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Column order matters because SqlClient maps DataTable columns to the table type by
        /// position, so id must stay first and Name second.
        /// </summary>
        private DataTable CreateDataTable(IEnumerable<DataClassificationClass> classes)
        {
            // Case-sensitive comparison with the invariant culture keeps the table's string
            // handling independent of the machine's locale.
            var dataTable = new DataTable("Classes")
            {
                CaseSensitive = true,
                Locale = CultureInfo.InvariantCulture
            };

            DataColumn idColumn = new DataColumn();
            idColumn.DataType = typeof(int);
            idColumn.ColumnName = "id";

            DataColumn nameColumn = new DataColumn();
            nameColumn.DataType = typeof(string);
            nameColumn.ColumnName = "Name";

            dataTable.Columns.Add(idColumn);
            dataTable.Columns.Add(nameColumn);

            foreach (var @class in classes)
            {
                AddClassRow(dataTable, @class);
            }

            return dataTable;
        }

        private void AddClassRow(DataTable dataTable, DataClassificationClass @class)
        {
            var newRow = dataTable.NewRow();
            // Example: a class with ClassId 4 and Name Pii becomes the row (4, Pii).
            newRow["id"] = @class.ClassId;
            newRow["Name"] = @class.Name;
            dataTable.Rows.Add(newRow);
        }
    }
}
