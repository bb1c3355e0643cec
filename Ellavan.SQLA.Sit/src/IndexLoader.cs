/*
 * Maps each row of the current database's index query to an Index that goes to the writer's index
 * consumer. Each index is attached to its owning object by object id within this database's scope.
 * Its numeric type code is translated to an IndexType value.
 */
using Ellavan.SQLA.Common.Helpers;
using Ellavan.SQLA.Sit.ObjectModel;
using Ellavan.SQLA.Sit.Snapshot.Common;
using System;
using System.Data;

internal class IndexLoader : ObjectLoaderBase<Index>, DatabaseCollector, IDbLoadable
{
    public override SitObjectType ObjectKind => SitObjectType.DbIndexes;

    protected override IDbCommand CreateCommand()
    {
        return Database.GetIndexCommand(DbObject.Name);
    }

    protected override IDisposableConsumer<Index> CreateConsumer()
    {
        return Writer.GetIndexConsumer();
    }

    protected override Index ReadObject(IDataReader reader)
    {
        Index index = new Index
        {
            Name = reader.GetValue<string>("name"),
            Parent = new ObjectId
            {
                Id = reader.GetValue<int>("object_id"),
                Type = ObjectType.Object,
                DbScope = this.DbObject.MajorId
            }
        };

        // The file group id and the type code are read from columns whose names come from
        // FormatStrings lookups.
        index.FileGroupId = reader.GetValue<int>(FormatStrings.Get(1048348247));
        index.IndexType = ToIndexType(reader.GetValue<byte>(FormatStrings.Get(1048352497)));

        return index;
    }

    /// <summary>
    /// Maps codes 0 through 7 one-to-one onto IndexType values, so 1 gives CLUSTERED; any other
    /// code throws InvalidCastException with the value in its message.
    /// </summary>
    private IndexType ToIndexType(byte value)
    {
        switch (value)
        {
            case 0:
                return IndexType.HEAP;
            case 1:
                return IndexType.CLUSTERED;
            case 2:
                return IndexType.NONCLUSTERED;
            case 3:
                return IndexType.XML;
            case 4:
                return IndexType.SPATIAL;
            case 5:
                return IndexType.CLUSTERED_COLUMNSTORE;
            case 6:
                return IndexType.NONCLUSTERED_COLUMNSTORE;
            case 7:
                return IndexType.NONCLUSTERED_HASH;
            default:
                throw new InvalidCastException(string.Format(FormatStrings.Get(1048353416), value, FormatStrings.Get(1048348601)));
        }
    }
}
