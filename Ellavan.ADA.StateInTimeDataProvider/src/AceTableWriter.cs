/*
 * Turns a permission entity into rows of the PermissionAccessMask table, one row per item. Each
 * row holds the entity's version, the item's numeric id and the item's ordinal, in the same order
 * as the three Int32 columns that GetTableColumns reports.
 */
using System;
using Ellavan.ADA.StateInTimeDataProvider.EffectivePermissions;
using Ellavan.AuditCore;

internal sealed class AceTableWriter : ITableColumnsProvider
{
	private static readonly TableColumnsContainer csvMandatoryColumnsInfo =
		new TableColumnsContainer(
			new[] {
				new ColumnDataType(Constants.CLIENT_ID, DataType.Int32),
				new ColumnDataType(Constants.DN_ID, DataType.Int32),
				new ColumnDataType(Constants.OBJECTID, DataType.Int32)
			});

	public void WriteRows(PermissionEntity entity, ObjectTypeRegistry writeTables)
	{
		var schema = EffectivePermissionsSchema.PermissionAccessMask;
		// The table is fetched by schema name, so repeated calls append to the same table. An
		// entity with no items writes nothing.
		var tableWriter = writeTables.GetOrCreate(schema.ToString());

		foreach (EntityWrapper item in entity.GetItems())
		{
			tableWriter.AddRow(
				new DataRowContainer(
					new[]
					{
						entity.GetVersion().ToString(),
						item.GetNumericId().ToString(),
						item.GetOrdinal().ToString()
					}));
		}
	}
	
	public TableColumnsContainer GetTableColumns()
	{
		return csvMandatoryColumnsInfo;
	}
}
