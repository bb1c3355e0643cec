/*
 * Builds parallel arrays, one slot per EffectivePermissionsSchema member, holding row writers,
 * table names, table column definitions and enum values. Every array is sized by GetSchemaCount,
 * so callers can index them with the enum's integer value.
 */
using Ellavan.ADA.StateInTimeDataProvider.EffectivePermissions;
using System.IO;

internal static class SchemaTables
{
    /// <summary>
    /// Opens one CsvRowWriter per schema member, at "&lt;table name&gt;.ess" under
    /// workingDirectory. The table name comes from SchemaObjectsTableName at the member's integer
    /// value. Each enum value is used directly as an array index, so the values must run
    /// contiguously from 0 to count minus 1.
    /// </summary>
    public static CsvRowWriter[] CreateSchemaDatabases(
        string workingDirectory)
    {
        var storageTables =
            new CsvRowWriter[GetSchemaCount()];
        foreach (var tableName in System.Enum.GetNames(typeof(EffectivePermissionsSchema)))
        {
            var effectivePermissionsSchemaId = (int) System.Enum.Parse(typeof(EffectivePermissionsSchema), tableName);
            var namePairSchemaObjTableName = EffectivePermissionsSchemaObjectConst.SchemaObjectsTableName[effectivePermissionsSchemaId];
            var storageTable = Path.Combine(workingDirectory, $"{namePairSchemaObjTableName}.ess");
            storageTables[effectivePermissionsSchemaId] = new CsvRowWriter(storageTable);
        }
        return storageTables;
    }

    public static string[] GetSchemaTableNames()
    {
        var tableNames = new string[GetSchemaCount()];
        tableNames[(int)EffectivePermissionsSchema.Objects] = SchemaTableNames.ObjectsTable;
        tableNames[(int)EffectivePermissionsSchema.PermissionAccessMask] = SchemaTableNames.PermissionAccessMaskTable;
        tableNames[(int)EffectivePermissionsSchema.SubjectsOnObjectsMap] = SchemaTableNames.SubjectsOnObjectsMapTable;
        tableNames[(int)EffectivePermissionsSchema.Schema] = SchemaTableNames.SchemaTable;
        tableNames[(int)EffectivePermissionsSchema.PropertyValues] = SchemaTableNames.PropertyValuesTable;
        return tableNames;
    }

    /// <summary>
    /// Slots are filled by fixed indexes 0 to 4 rather than by enum value. Each slot is assigned
    /// once, so all five are set when the enum has five members.
    /// </summary>
    public static ITableColumnsProvider[] CreateTableDefinitions()
    {
        var tableDefinitions = new ITableColumnsProvider[GetSchemaCount()];
        tableDefinitions[0] = new ObjectsTableWriter();
        tableDefinitions[1] = new AceTableWriter();
        tableDefinitions[3] = new EffectivePermissionsRowWriter2();
        tableDefinitions[2] = new ContainersTableWriter();
        tableDefinitions[4] = new EffectivePermissionsRowWriter();
        return tableDefinitions;
    }

    /// <summary>
    /// Calls GetTableColumns on each definition from CreateTableDefinitions and stores the result
    /// at the same index.
    /// </summary>
    public static TableColumnsContainer[] BuildTableColumns()
    {
        var containers = new TableColumnsContainer[GetSchemaCount()];
        var tableColumnsContainers = CreateTableDefinitions();
        for (var i = 0; i < tableColumnsContainers.Length; i++)
        {
            containers[i] = tableColumnsContainers[i].GetTableColumns();
        }
        return containers;
    }

    public static EffectivePermissionsSchema[] GetSchemaEnumValues()
    {
        var schemaTypes = new EffectivePermissionsSchema[GetSchemaCount()];
        schemaTypes[0] = EffectivePermissionsSchema.Objects;
        schemaTypes[1] = EffectivePermissionsSchema.PermissionAccessMask;
        schemaTypes[3] = EffectivePermissionsSchema.PropertyValues;
        schemaTypes[2] = EffectivePermissionsSchema.Schema;
        schemaTypes[4] = EffectivePermissionsSchema.SubjectsOnObjectsMap;

        return schemaTypes;
    }

    /// <summary>
    /// The count is the number of enum names. Every array in this class is sized by it.
    /// </summary>
    public static int GetSchemaCount()
    {
        return System.Enum.GetNames(typeof (EffectivePermissionsSchema)).Length;
    }
}
