/*
 * Supplies what ObjectLoaderBase needs for destination data spaces: a command scoped to the
 * current database's name, the writer's matching consumer, and a mapping from each reader row into
 * a DestinationDataSpace.
 */
using Ellavan.SQLA.Common.Helpers;
using Ellavan.SQLA.Sit.ObjectModel;
using Ellavan.SQLA.Sit.Snapshot.Common;
using System.Data;

internal sealed class DestinationDataSpaceSource : ObjectLoaderBase<DestinationDataSpace>, DatabaseCollector, IDbLoadable
{
    public override SitObjectType ObjectKind => SitObjectType.DbDestinationDataSpaces;

    protected override IDbCommand CreateCommand()
    {
        return this.Database.CreateDestinationDataSpaceCommand(this.DbObject.Name);
    }

    protected override IDisposableConsumer<DestinationDataSpace> CreateConsumer()
    {
        return this.Writer.GetDestinationDataSpaceConsumer();
    }

    protected override DestinationDataSpace ReadObject(IDataReader reader)
    {
        DestinationDataSpace destinationDataSpace = new DestinationDataSpace();
        // Only these two ids are read from the row; the object has no other values set here.
        destinationDataSpace.PartitionSchemeId = reader.GetValue<int>("PartitionSchemeId");
        destinationDataSpace.FileGroupId = reader.GetValue<int>("FileGroupId");
        return destinationDataSpace;
    }
}
