/*
 * Loads full-text stop lists for the current database object. CreateCommand builds the query from
 * the database name, ReadObject turns each reader row into a FullTextStopList, and the items go to
 * the consumer that Writer supplies.
 */
using Ellavan.Common.SitLib.Utils;
using Ellavan.SQLA.Common.Helpers;
using Ellavan.SQLA.Sit.ObjectModel;
using Ellavan.SQLA.Sit.Snapshot.Common;
using System.Data;

internal sealed class FullTextStopListMapper : ObjectLoaderBase<FullTextStopList>, DatabaseCollector, IDbLoadable
{
	public override SitObjectType ObjectKind => SitObjectType.FullTextStopList;

	protected override IDbCommand CreateCommand()
	{
		return Database.CreateCommand(DbObject.Name);
	}

	protected override IDisposableConsumer<FullTextStopList> CreateConsumer()
	{
		return Writer.GetFullTextStopListConsumer();
	}

	protected override FullTextStopList ReadObject(IDataReader reader)
	{
		FullTextStopList list = new FullTextStopList();
		SecurityLoader.LoadDatabaseObject(list, "SearchPropertyListId", reader, DbObject.MajorId);
		// The path is the database name, then two fixed folder labels, then the list's name, so
		// Name must already be set by the load call above.
		list.Path = SecurityLoader.JoinPrefixedParts(DbObject.Name, new string[] { "Stop List", "Properties", list.Name });
		return list;
	}
}
