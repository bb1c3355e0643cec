using System.Data;
using Ellavan.SQLA.Sit.ObjectModel;
using Ellavan.SQLA.Sit.Snapshot.Common;

internal sealed class ContractRepository : ObjectLoaderBase<Contract>, DatabaseCollector, IDbLoadable
{
	public override SitObjectType ObjectKind => SitObjectType.Contract;

	protected override IDbCommand CreateCommand()
	{
		return Database.SelectContractsCommand(DbObject.Name);
	}

	protected override IDisposableConsumer<Contract> CreateConsumer()
	{
		return Writer.GetContractConsumer();
	}

	protected override Contract ReadObject(IDataReader reader)
	{
		var obj = new Contract();
		// Joins the database name, a fixed segment, "contracts" and obj.Name, so it must come
		// after the load above.
		SecurityLoader.LoadDatabaseObject(obj, "ClrObject", reader, DbObject.MajorId);
		obj.Path = SecurityLoader.JoinPrefixedParts(DbObject.Name, new[] { FormatStrings.Get(1048354249), "contracts", obj.Name });
		return obj;
	}
}
