/*
 * Writes tabular data to a CSV file through a CsvWriter. The constructor creates the target folder
 * if needed, WriteHeader emits the column names in TableHeader order, and WriteRow or WriteRows
 * emit each row's Values in turn. Dispose releases the underlying writer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Ellavan.ADA.StateInTimeDataProvider.EffectivePermissions;

internal sealed class CsvRowWriter : IDisposable
{
    private readonly CsvWriter _csvWriter;

    public CsvRowWriter(string csvFilePath)
    {
        var directory = Path.GetDirectoryName(csvFilePath);
        // The folder is created before the CsvWriter opens the file, so a path under a missing
        // folder can still be written.
        if (!Directory.Exists(directory))
            Directory.CreateDirectory(directory);
        _csvWriter = new CsvWriter(csvFilePath);
    }

    public void WriteHeader(TableColumnsContainer columns)
    {
        var headerColumns = new List<string>();
        foreach (var column in columns.TableHeader)
            headerColumns.Add(column.Name);

        _csvWriter.WriteCsvRow(headerColumns);
    }

    public void WriteRow(DataRowContainer dataRow)
    {
        _csvWriter.WriteCsvRow(dataRow.Values);
    }

    public void WriteRows(IEnumerable<DataRowContainer> nodeResults)
    {
        foreach (var processedResult in nodeResults)
            WriteRow(processedResult);
    }

    public void Dispose()
    {
        _csvWriter.Dispose();
    }
}
