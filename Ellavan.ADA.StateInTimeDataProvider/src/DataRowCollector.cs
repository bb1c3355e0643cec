/*
 * Holds a named list of row containers that callers fill one row or a batch at a time and later
 * read back in the order added.
 */
using System.Collections.Generic;
using Ellavan.ADA.StateInTimeDataProvider.EffectivePermissions;

internal sealed class DataRowCollector
{
    private readonly string name;
    private readonly List<DataRowContainer> rows = new List<DataRowContainer>();
    public DataRowCollector(string name)
    {
        this.name = name;
    }
    public string GetName()
    {
        return name;
    }
    public IEnumerable<DataRowContainer> GetRows()
    {
        // Returns the backing list itself, so rows added later also show up through an earlier
        // result.
        return rows;
    }
    public void AddRow(DataRowContainer row)
    {
        rows.Add(row);
    }
    public void AddRows(IEnumerable<DataRowContainer> newRows)
    {
        rows.AddRange(newRows);
    }
}
