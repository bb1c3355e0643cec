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
		var contract = new Contract();
		// Joins the database name, a fixed segment, "contracts" and contract.Name, so it must come
		// after the load above.
		SecurityLoader.LoadDatabaseObject(contract, "ClrObject", reader, DbObject.MajorId);
		contract.Path = SecurityLoader.JoinPrefixedParts(DbObject.Name, new[] { FormatStrings.Get(1048354249), "contracts", contract.Name });
		return contract;
	}
}
