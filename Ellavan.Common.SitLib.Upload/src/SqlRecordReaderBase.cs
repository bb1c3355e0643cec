using System;
using System.Data;
#nullable enable
/// <summary>
/// Base class for out datatablereader. It's uses SqlMetaData fetching from FieldCount with Interface.
/// </summary>
internal abstract class SqlRecordReaderBase : DataReaderBase
{
    // Fetch MetaData
    protected abstract Microsoft.SqlServer.Server.SqlMetaData[] GetFieldMetaData();

    // Count of current data is metadata count
    public override int FieldCount => GetFieldMetaData().Length;

    // SchemaTable is a fake datatable created from metadata
    public override DataTable? GetSchemaTable()
    {
        // Builds an empty table with one column per field type, only so DataTableReader can
        // produce a standard schema table from it.
        using (DataTable schemaTable = new DataTable())
        {
            // The order of the types sets the column order, which must match the metadata order.
            Type[] types = this.GetFieldTypes();
            for (var i = 0; i < types.Length; ++i)
                schemaTable.Columns.Add(new DataColumn { DataType = types[i] });

            // Return schema table of created fake datatable
            using (var dt = new DataTableReader(schemaTable))
                return dt.GetSchemaTable();
        }
    }

    /// <summary>
    /// The row array must match GetFieldMetaData in length and order, because SetValues assigns
    /// values by position.
    /// </summary>
    protected Microsoft.SqlServer.Server.SqlDataRecord CreateRecord(object[] row)
    {
        // GetFieldMetaData is called once for each record, so it runs again for every row.
        var data = new Microsoft.SqlServer.Server.SqlDataRecord(GetFieldMetaData());
        // Easy way to set all values - just pass array and get values by index
        data.SetValues(row);
        return data;
    }
}
