/*
 * Declares a fixed three-column table and turns each effective access entry into one row of that
 * table. Rows go to the collector that the registry keeps for the PropertyValues schema. The
 * column set is built once, in the static constructor, and every instance shares it.
 */
using Ellavan.ADA.StateInTimeDataProvider.EffectivePermissions;

internal sealed class EffectivePermissionsRowWriter2 : ITableColumnsProvider
{
    private static readonly TableColumnsContainer columns;
    static EffectivePermissionsRowWriter2()
    {
        columns = new TableColumnsContainer(new ColumnDataType[]
        {
            new ColumnDataType(ResourceStrings.GetString(-655393665), DataType.Int32),
            new ColumnDataType(ResourceStrings.GetString(-655393548), DataType.Int32),
            new ColumnDataType(ResourceStrings.GetString(-655393509), DataType.MVString)
        });
    }
    /// <summary>
    /// Builds the row only from the entry; the property and access arguments do not affect the
    /// values written.
    /// </summary>
    public void FillRow(EffectiveAccessEntry entry, ObjectTypeRegistry registry, Ellavan.ADA.Common.ADProp property, AccessEntry access)
    {
        EffectivePermissionsSchema schema = EffectivePermissionsSchema.PropertyValues;
        // Rows always go to the PropertyValues schema's collector, found by the schema's name and created on
        // first use.
        DataRowCollector collector = registry.GetOrCreate(schema.ToString());
        string sourceText = entry.GetSourceText();
        long sequenceNumber = entry.GetSequenceNumber();
        long rowNumber = entry.GetRowNumber();
        // Values must follow the column order declared in the static constructor: sequence number,
        // row number, then source text, all as strings.
        var values = new string[] { sequenceNumber.ToString(), rowNumber.ToString(), sourceText };
        collector.AddRow(new DataRowContainer(values));
    }
    public TableColumnsContainer GetTableColumns()
    {
        // Returns the shared static container, so any change a caller makes to it affects every
        // writer.
        return columns;
    }
}
