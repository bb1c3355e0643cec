/*
 * Database-scoped readers that load assemblies and asymmetric keys for a snapshot. Each one
 * supplies the select command for the database named by DbObject.Name, the matching consumer from
 * Writer, and a ReadObject that maps one row to a new object whose Path is built under that
 * database name.
 */
using System.Data;
using Ellavan.SQLA.Sit.ObjectModel;
using Ellavan.SQLA.Sit.Snapshot.Common;

/// <summary>
/// Reads the assembly rows of one database, named by DbObject.Name, and passes them to the snapshot
/// builder's assembly consumer.
/// </summary>
internal class AssemblyReader : ObjectLoaderBase<Assembly>, DatabaseCollector, IDbLoadable
{
    public override SitObjectType ObjectKind => SitObjectType.Assembly;

    protected override IDbCommand CreateCommand()
    {
        return Database.CreateAssemblySelectCommand(DbObject.Name);
    }

    protected override IDisposableConsumer<Assembly> CreateConsumer()
    {
        return Writer.GetAssemblieConsumer();
    }

    protected override Assembly ReadObject(IDataReader reader)
    {
        Assembly assembly = new Assembly();

        // The row is loaded into the object before Path is built, so the path uses the Name the
        // load left on it.
        SecurityLoader.LoadDatabaseObject(assembly, FormatStrings.GetString(1048352335), reader, DbObject.MajorId);
        assembly.Path = SecurityLoader.JoinPrefixedParts(DbObject.Name, new[] { FormatStrings.GetString(1048352313), assembly.Name });

        return assembly;

    }
}

internal sealed class AsymmetricKeyReader : ObjectLoaderBase<AsymmetricKey>, DatabaseCollector, IDbLoadable
{
    public override SitObjectType ObjectKind => SitObjectType.AsymmetricKey;

    protected override IDbCommand CreateCommand()
    {
        return Database.CreateAsymmetricKeySelectCommand(DbObject.Name);
    }

    protected override IDisposableConsumer<AsymmetricKey> CreateConsumer()
    {
        return Writer.GetAsymmetricKeyConsumer();
    }

    protected override AsymmetricKey ReadObject(IDataReader reader)
    {
        AsymmetricKey key = new AsymmetricKey();

        SecurityLoader.LoadDatabaseObject(key, FormatStrings.GetString(1048352296), reader, DbObject.MajorId);
        // The key path has two fixed segments before the key name, while the assembly path has
        // one, and both sit under the database name.
        key.Path = SecurityLoader.JoinPrefixedParts(DbObject.Name, new[] { FormatStrings.GetString(1048352370), FormatStrings.GetString(1048352256), key.Name });

        return key;
    }
}
