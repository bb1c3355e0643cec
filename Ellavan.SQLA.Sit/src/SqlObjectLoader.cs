/*
 * Loads the SQL objects of one database. The command lists objects for DbObject.Name, ReadObject
 * turns each row into a SqlObject, and the writer's consumer receives the results.
 */
using System.Data;
using Ellavan.SQLA.Common.Helpers;
using Ellavan.SQLA.Sit.ObjectModel;
using Ellavan.SQLA.Sit.Snapshot.Common;

internal class SqlObjectLoader : ObjectLoaderBase<SqlObject>, DatabaseCollector, IDbLoadable
{
	public override SitObjectType ObjectKind => SitObjectType.SqlObject;

	protected override IDbCommand CreateCommand()
	{
		return Database.GetListSqlObjectsCmd(DbObject.Name);
	}

	protected override IDisposableConsumer<SqlObject> CreateConsumer()
	{
		return Writer.GetObjectConsumer();
	}

	protected override SqlObject ReadObject(IDataReader rd)
	{
		// Both the type code and its description feed the classification and are also stored
		// unchanged on the object.
		string value = SqlHelper.GetValue<string>(rd, FormatStrings.alm(1048352497));
		string value2 = SqlHelper.GetValue<string>(rd, FormatStrings.alm(1048353487));
		SqlObjectType soType = SecurityLoader.ToSqlObjectType(value, value2, Logger);
		// Rows classified as user tables produce null instead of an object.
		if (soType == SqlObjectType.USER_TABLE)
		{
			return null;
		}
		SqlObject sqlObject = new SqlObject();
		sqlObject.SqlObjectType = soType;
		sqlObject.SOTypeCode = value;
		sqlObject.SOTypeDesc = value2;
		// SecurityLoader fills the remaining columns, tagging the object with the database's major
		// id and name.
		SecurityLoader.LoadSqlObject(rd, sqlObject, DbObject.MajorId, DbObject.Name);
		return sqlObject;
	}
}
