/*
 * Turns the per-group counters of an IObjectsCountByClasses into rows of one reusable DataTable,
 * and supplies DELETE and SELECT texts for the same table name. Insert builds the table on first
 * use, empties it, and then walks each group's Servers, Shares and TopFolders maps. For every key
 * in those maps it adds one row per classification counter. Each row records the key, its indent
 * level, the classification ID, that classification's count and the group ID. The table this
 * instance returns is cleared again by the next Insert and released by Dispose, so a caller must
 * use it before either of those calls.
 */
using System;
using System.Data;
using System.Globalization;

namespace Ellavan.DataClassification.Core
{
    /// <summary>
    /// Data Writer for <see cref="IObjectsCountByClasses"/>
    /// </summary>
    public abstract class ObjectsCountByClassesDataWriter : IObjectsCountByClassesDataWriter, IDisposable
    {
        private readonly IDataDiscoveryTableNamesAccessor tableNamesAccessor;
        private DataTable dataTable;

        /// <summary>
        /// Constructor
        /// </summary>
        protected ObjectsCountByClassesDataWriter(IDataDiscoveryTableNamesAccessor tableNamesAccessor)
        {
            this.tableNamesAccessor = tableNamesAccessor;
        }

        private IDataDiscoveryTableNamesAccessor TableNamesAccessor => this.tableNamesAccessor;

        /// <summary>
        /// The TopFolders column it sums holds the per-classification object counts written by
        /// FillInDataRow, so the sum covers every row of every group.
        /// </summary>
        private string SelectQueryCountReportData()
        {
            // This text is a SELECT of the TopFolders sum from the count table.
            return ("SELECT SUM(TopFolders) AS TopFolders FROM ")
                   + this.TableNamesAccessor.DataObjectsCountByClassesTableName;
        }

        /// <summary>
        /// Filling the <see cref="DataTable"/> with objects count by classes
        /// </summary>
        /// <returns><see cref="DataTable"/></returns>
        public DataTable Insert(IObjectsCountByClasses objectsCountByClasses)
        {
            // The schema is built once per instance, and later calls reuse the same table object.
            if (this.dataTable == null) 
                this.CreateDataTable();
            // Clearing removes the rows from the previous Insert, so the result reflects only the
            // groups passed in now; an empty DataClassificationGroups gives an empty table.
            this.DataTable.Clear();

            foreach (var classificationGroup in objectsCountByClasses.DataClassificationGroups)
            {
                this.FillInDataRows(classificationGroup.Value, classificationGroup.Key);
            }

            // This marks every added row as Unchanged.
            this.DataTable.AcceptChanges();

            return this.dataTable;
        }

        /// <summary>
        /// Query for clearing the objects count table
        /// </summary>
        public string DeleteQuery()
        {
            return "DELETE FROM " + this.TableNamesAccessor.DataObjectsCountByClassesTableName;
        }

        private DataTable DataTable => this.dataTable;

        private void CreateDataTable()
        {
            var serversColumn = new DataColumn
            {
                DataType = typeof(string),
                ColumnName = "Servers"
            };

            var topFoldersColumn = new DataColumn
            {
                DataType = typeof(int),
                ColumnName = nameof(GroupObjectsCountByClasses.TopFolders)
            };

            var sharesColumn = new DataColumn
            {
                DataType = typeof(int),
                ColumnName = nameof(GroupObjectsCountByClasses.Shares)
            };

            var nestedFoldersColumn = new DataColumn
            {
                DataType = typeof(int),
                ColumnName = nameof(ObjectsByClassesCacheData.ObjectsByClassifications)
            };

            var indentLevelColumn = new DataColumn
            {
                DataType = typeof(int),
                ColumnName = nameof(ObjectsByClassesCacheData.IndentLevel)
            };

            var tableName = this.TableNamesAccessor.DataObjectsCountByClassesTableName;
            // CaseSensitive makes string comparisons in the table distinguish case, so keys
            // differing only in case stay distinct there. The invariant culture keeps comparisons
            // and formatting independent of the machine locale.
            var countTable = new DataTable(tableName)
            {
                CaseSensitive = true,
                Locale = CultureInfo.InvariantCulture
            };
            // The columns go in this order: Servers, IndentLevel, ObjectsByClassifications,
            // TopFolders, Shares.
            countTable.Columns.Add(serversColumn);
            countTable.Columns.Add(indentLevelColumn);
            countTable.Columns.Add(nestedFoldersColumn);
            countTable.Columns.Add(topFoldersColumn);
            countTable.Columns.Add(sharesColumn);

            this.dataTable = countTable;
        }

        private void FillInDataRows(GroupObjectsCountByClasses groupObjectsCountByClasses, int id)
        {
            this.FillInDataRows(this.DataTable, groupObjectsCountByClasses.Servers, id);
            this.FillInDataRows(this.DataTable, groupObjectsCountByClasses.Shares, id);
            this.FillInDataRows(this.DataTable, groupObjectsCountByClasses.TopFolders, id);
        }

        /// <summary>
        /// For example, group 7 with Servers {"srv1": IndentLevel 0, counts {3:2, 5:1}} adds the
        /// rows ("srv1",0,3,2,7) and ("srv1",0,5,1,7). A key with no counters adds no rows.
        /// </summary>
        private void FillInDataRows(DataTable countTable, System.Collections.Generic.IDictionary<string, ObjectsByClassesCacheData> objects, int id)
        {
            foreach (var item in objects)
            {
                foreach (var classificationCount in item.Value.ObjectsByClassifications)
                {
                    this.FillInDataRow(countTable, item.Key, classificationCount.Key, classificationCount.Value, id, item.Value.IndentLevel);
                }
            }
        }

        /// <summary>
        /// The values are written under the column names created in CreateDataTable: the
        /// classification ID goes in ObjectsByClassifications, the count in TopFolders and the
        /// group ID in Shares.
        /// </summary>
        private void FillInDataRow(DataTable countTable, string server, int classification, int objectsCount, int parent, int indentLevel)
        {
            var countRow = countTable.NewRow();
            countRow["Servers"] = server;
            countRow[nameof(ObjectsByClassesCacheData.IndentLevel)] = indentLevel;
            countRow[nameof(ObjectsByClassesCacheData.ObjectsByClassifications)] = classification;
            countRow[nameof(GroupObjectsCountByClasses.TopFolders)] = objectsCount;
            countRow[nameof(GroupObjectsCountByClasses.Shares)] = parent;
            countTable.Rows.Add(countRow);
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            // The null checks cover an instance on which Insert was never called.
            this.dataTable?.Clear();
            this.dataTable?.Dispose();
        }
    }
}
