using System.Data;
using Ellavan.SQLA.Sit.ObjectModel;
using Ellavan.SQLA.Sit.Snapshot.Common;

/// <summary>
/// Reads the assembly rows of one database, named by Context.Name, and passes them to the snapshot
/// builder's assembly consumer.
/// </summary>
internal sealed class AssemblyReader : ObjectLoaderBase<Assembly>, DatabaseCollector, IDbLoadable
{
    public override SitObjectType Type => SitObjectType.Assembly;

    protected override IDbCommand NameDbCommand()
    {
        return SqlContext.CreateAssemblySelectCommand(Context.Name);
    }

    protected override IDisposableConsumer<Assembly> NameConsumer()
    {
        return _snapshotBuilder.GetAssemblieConsumer();
    }

    protected override Assembly GenerateObject(IDataReader reader)
    {
        Assembly assembly = new Assembly();

        // The common fields must be loaded first, because the path below uses assembly.Name.
        SecurityLoader.LoadDatabaseObject(assembly, FormatStrings.GetString(1048352335), reader, Context.MajorId);
        // The path is the database name joined with one fixed segment and the assembly name.
        assembly.Path = SecurityLoader.JoinPrefixedParts(Context.Name, new[] { FormatStrings.GetString(1048352313), assembly.Name });

        return assembly;

    }
}

/// <summary>
/// This works like the assembly reader but for asymmetric keys.
/// </summary>
internal sealed class AsymmetricKeyReader : ObjectLoaderBase<AsymmetricKey>, DatabaseCollector, IDbLoadable
{
    public override SitObjectType Type => SitObjectType.AsymmetricKey;

    protected override IDbCommand NameDbCommand()
    {
        return SqlContext.CreateAsymmetricKeySelectCommand(Context.Name);
    }

    protected override IDisposableConsumer<AsymmetricKey> NameConsumer()
    {
        return _snapshotBuilder.GetAsymmetricKeyConsumer();
    }

    protected override AsymmetricKey GenerateObject(IDataReader reader)
    {
        AsymmetricKey key = new AsymmetricKey();

        SecurityLoader.LoadDatabaseObject(key, FormatStrings.GetString(1048352296), reader, Context.MajorId);
        // The key path has two fixed segments before the key name, which must already be loaded.
        key.Path = SecurityLoader.JoinPrefixedParts(Context.Name, new[] { FormatStrings.GetString(1048352370), FormatStrings.GetString(1048352256), key.Name });

        return key;
    }
}
