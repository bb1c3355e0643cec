using Ellavan.Common.SitLib.Utils;
using Ellavan.SQLA.Common.Helpers;
using Ellavan.SQLA.Sit.ObjectModel;
using Ellavan.SQLA.Sit.Snapshot.Common;
using System.Data;

internal sealed class FullTextStopListMapper : ObjectLoaderBase<FullTextStopList>, DatabaseCollector, IDbLoadable
{
	public override SitObjectType GetObjectClass()
	{
		return SitObjectType.FullTextStopList;
	}

	protected override IDbCommand CreateCommand()
	{
		return base.commandFactory.CreateCommand(base.definition.Name);
	}

	protected override IDisposableConsumer<FullTextStopList> CreateConsumer()
	{
		return base.sqlaReader.GetFullTextStopListConsumer();
	}

	protected override FullTextStopList ReadEntity(IDataReader reader)
	{
		FullTextStopList list = new FullTextStopList();
		// Loading must come first, because the path below ends with list.Name, which this call
		// fills.
		SecurityLoader.LoadDatabaseObject(list, "SearchPropertyListId", reader, base.definition.MajorId);
		// The path is rooted at the definition name, so the same list in different databases gets
		// different paths.
		list.Path = SecurityLoader.JoinPrefixedParts(base.definition.Name, new string[] { "Stop List", "Properties", list.Name });
		return list;
	}
}
