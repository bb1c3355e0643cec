using Ellavan.Common.SitLib.Utils;
using Ellavan.SQLA.Common.Helpers;
using Ellavan.SQLA.Sit.ObjectModel;
using Ellavan.SQLA.Sit.Snapshot.Common;
using System.Data;

internal sealed class SymmetricKeyMapper : ObjectLoaderBase<SymmetricKey>, DatabaseCollector, IDbLoadable
{
	public override SitObjectType GetObjectClass()
	{
		return SitObjectType.SymmetricKey;
	}

	protected override IDbCommand CreateCommand()
	{
		// The command is built per definition name, so each collected database runs its own query.
		return base.commandFactory.CreateCommandOfSymmetricKey(base.definition.Name);
	}

	protected override IDisposableConsumer<SymmetricKey> CreateConsumer()
	{
		return base.sqlaReader.GetSymmetricKeyConsumer();
	}

	protected override SymmetricKey ReadEntity(IDataReader reader)
	{
		SymmetricKey key = new SymmetricKey();
		// The name used in the path below is only set here, so this call must stay first.
		SecurityLoader.LoadDatabaseObject(key, "SearchPropertyId", reader, base.definition.MajorId);
		key.Path = SecurityLoader.JoinPrefixedParts(base.definition.Name, new string[] { "SearchProperty", "Encryption Keys", key.Name });
		return key;
	}
}
