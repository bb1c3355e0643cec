using System.Data;
using Ellavan.SQLA.Sit.ObjectModel;
using Ellavan.SQLA.Sit.Snapshot.Common;

internal sealed class ContractRepository : ObjectLoaderBase<Contract>, DatabaseCollector, IDbLoadable
{
	public override SitObjectType ObjectType
	{
		get { return SitObjectType.Contract; }
	}

	protected override IDbCommand CreateCommand()
	{
		return _commandBuilder.SelectContractsCommand(_database.Name);
	}

	protected override IDisposableConsumer<Contract> CreateConsumer()
	{
		return _objectWriter.GetContractConsumer();
	}

	protected override Contract ReadContract(IDataReader reader)
	{
		var obj = new Contract();
		// Joins the database name, a fixed segment, "contracts" and obj.Name, so it must come
		// after the load above.
		SecurityLoader.LoadDatabaseObject(obj, "ClrObject", reader, _database.MajorId);
		obj.Path = SecurityLoader.JoinPrefixedParts(_database.Name, new[] { FormatStrings.Get(1048354249), "contracts", obj.Name });
		return obj;
	}
}
