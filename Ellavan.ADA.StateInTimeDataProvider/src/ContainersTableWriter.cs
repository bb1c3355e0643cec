/*
 * Writes one row per tracked object into the Schema table and reports the five columns those rows
 * are laid out against.
 */
using Ellavan.ADA.StateInTimeDataProvider.EffectivePermissions;
using Ellavan.AuditCore;

using System;

internal sealed class ContainersTableWriter : ITableColumnsProvider
{
	private static readonly TableColumnsContainer csvMandatoryColumnsInfo =
		new TableColumnsContainer(
			new[] {
				new ColumnDataType( Constants.ID, DataType.Int32),
				new ColumnDataType( Constants.OBJECT_GUID, DataType.Guid),
				new ColumnDataType(Constants.OBJECT_NAME, DataType.String),
				new ColumnDataType(Constants.PATH, DataType.String),
				new ColumnDataType(Constants.DB_TYPE_ID, DataType.Int32)
			});

	public void WriteRow(TrackedObject trackedObject, ObjectTypeRegistry writeTables)
	{
		// Rows go to the Schema table, the slot SchemaTables gives this writer.
		var schema = EffectivePermissionsSchema.Schema;

		// The five values match the five declared columns by position. The object type appears
		// twice: first as its name, then as its integer value for the Int32 DB_TYPE_ID column. The
		// GUID is formatted with Constants.GUID_FORMAT so every row writes it the same way.
		writeTables.GetOrCreate(schema.ToString()).AddRow(
			new DataRowContainer(
				new[]
				{
					trackedObject.Id().ToString(),
					trackedObject.ObjectGuid().ToString(Constants.GUID_FORMAT),
					trackedObject.Name(),
					trackedObject.ObjectType().ToString(),
					((int)trackedObject.ObjectType()).ToString()
				}));
	}
	public TableColumnsContainer GetTableColumns()
	{
		return csvMandatoryColumnsInfo;
	}
}
