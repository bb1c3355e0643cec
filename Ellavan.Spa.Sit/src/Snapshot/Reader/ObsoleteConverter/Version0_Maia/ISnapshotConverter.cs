/*
 * Bundles the Maia common and site collection converter sets behind two properties.
 */
namespace Ellavan.Spa.Sit.Snapshot.Reader.ObsoleteConverter.Version0_Maia
{
    interface ISnapshotConverter
    {
        ICommonSnapshotConverter CommonSnapshotConverter { get; }

        ISiteCollectionSnapshotConverter SiteCollectionSnapshotConverter { get; }
    }
}
