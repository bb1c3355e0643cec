/*
 * Loads symmetric keys for the current database object. CreateCommand builds the query from the
 * database name, ReadObject turns each reader row into a SymmetricKey, and the items go to the
 * consumer that Writer supplies.
 */
using Ellavan.Common.SitLib.Utils;
using Ellavan.SQLA.Common.Helpers;
using Ellavan.SQLA.Sit.ObjectModel;
using Ellavan.SQLA.Sit.Snapshot.Common;
using System.Data;

internal sealed class SymmetricKeyMapper : ObjectLoaderBase<SymmetricKey>, DatabaseCollector, IDbLoadable
{
	public override SitObjectType ObjectKind => SitObjectType.SymmetricKey;

	protected override IDbCommand CreateCommand()
	{
		return Database.CreateCommandOfSymmetricKey(DbObject.Name);
	}

	protected override IDisposableConsumer<SymmetricKey> CreateConsumer()
	{
		return Writer.GetSymmetricKeyConsumer();
	}

	protected override SymmetricKey ReadObject(IDataReader reader)
	{
		SymmetricKey key = new SymmetricKey();
		SecurityLoader.LoadDatabaseObject(key, "SearchPropertyId", reader, DbObject.MajorId);
		// The path is the database name, then two fixed labels, then the key's name, so Name must
		// already be set by the load call above.
		key.Path = SecurityLoader.JoinPrefixedParts(DbObject.Name, new string[] { "SearchProperty", "Encryption Keys", key.Name });
		return key;
	}
}
