/*
 * Owns one CSV writer per schema table, created under a path. InitializeColumns gives writer i the
 * header at index i, so the two arrays must line up. ApplyValues sends each collector's rows to
 * the writer whose index is the enum value named by the collector's name.
 */
using System;
using System.Collections.Generic;
using Ellavan.ADA.Common.DBReporting;
using Ellavan.ADA.StateInTimeDataProvider.EffectivePermissions;

internal sealed class EffectivePermissionsLoader : IDisposable
{
    private readonly CsvRowWriter[] _writers;

    private static Dictionary<string, int> _schemaIndexes;

    static EffectivePermissionsLoader()
    {
        // Case-insensitive map from each enum member name to its integer value, built once per
        // process.
        _schemaIndexes = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        foreach (string text in Enum.GetNames(typeof(EffectivePermissionsSchema)))
        {
            int value = (int)Enum.Parse(typeof(EffectivePermissionsSchema), text);
            _schemaIndexes.Add(text, value);
        }
    }

    public EffectivePermissionsLoader(string path)
    {
        _writers = SchemaTables.CreateSchemaDatabases(path);
    }

    public void InitializeColumns()
    {
        for (int i = 0; i < _writers.Length; i++)
        {
            _writers[i].WriteHeader(EffectivePermissionsSchemaObjectConst.SchemaObjectsTableHeader[i]);
        }
    }

    public void ApplyValues(ObjectTypeRegistry registry)
    {
        foreach (DataRowCollector collector in registry.GetAll())
        {
            // A collector whose name matches no enum member makes the indexer throw
            // KeyNotFoundException.
            _writers[_schemaIndexes[collector.GetName()]].WriteRows(collector.GetRows());
        }
    }

    public void Dispose()
    {
        CsvRowWriter[] array = _writers;
        foreach (CsvRowWriter val in array)
        {
            val.Dispose();
        }
    }
}
