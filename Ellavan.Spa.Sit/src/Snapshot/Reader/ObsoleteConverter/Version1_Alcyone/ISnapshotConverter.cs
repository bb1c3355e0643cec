/*
 * Bundles the Alcyone common and site collection converter sets behind two properties.
 */
namespace Ellavan.Spa.Sit.Snapshot.Reader.ObsoleteConverter.Version1_Alcyone
{
    interface ISnapshotConverter
    {
        ICommonSnapshotConverter CommonSnapshotConverter { get; }

        ISiteCollectionSnapshotConverter SiteCollectionSnapshotConverter { get; }
    }
}
