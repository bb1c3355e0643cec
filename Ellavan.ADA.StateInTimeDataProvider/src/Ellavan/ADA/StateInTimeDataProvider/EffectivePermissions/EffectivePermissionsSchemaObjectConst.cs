/*
 * Exposes the schema objects' column layouts, table names and enum values as static arrays. Each
 * array is built once by SchemaTables in the static constructor before the class is first used.
 */
namespace Ellavan.ADA.StateInTimeDataProvider.EffectivePermissions
{
    public static class EffectivePermissionsSchemaObjectConst
    {
        public static readonly TableColumnsContainer[] SchemaObjectsTableHeader;

        public static readonly string[] SchemaObjectsTableName;

        public static readonly EffectivePermissionsSchema[] SchemaObjectsArray;

        static EffectivePermissionsSchemaObjectConst()
        {
            SchemaObjectsTableHeader = SchemaTables.BuildTableColumns();

            SchemaObjectsTableName = SchemaTables.GetSchemaTableNames();

            SchemaObjectsArray = SchemaTables.GetSchemaEnumValues();
        }
    }
}
