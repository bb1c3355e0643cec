// Written from their callers (the table writers, SchemaTables, TableColumnsContainer): a column
// is a name and its SiT data type; a table writer hands out its columns.
namespace Ellavan.ADA.StateInTimeDataProvider.EffectivePermissions
{
    public sealed class ColumnDataType
    {
        public ColumnDataType(string name, DataType dataType)
        {
            Name = name;
            Type = dataType;
        }

        public string Name { get; }

        public DataType Type { get; }
    }

    internal interface ITableColumnsProvider
    {
        TableColumnsContainer GetTableColumns();
    }
}
