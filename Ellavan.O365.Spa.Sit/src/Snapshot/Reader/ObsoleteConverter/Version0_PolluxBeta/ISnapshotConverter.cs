/*
 * Groups the shared and the site collection converters for the older format into one object.
 */
namespace Ellavan.O365.Spa.Sit.Snapshot.Reader.ObsoleteConverter.Version0_PolluxBeta
{
    interface ISnapshotConverter
    {
        ICommonConverter CommonSnapshotConverter { get; }
        ISiteCollectionConverter SiteCollectionSnapshotConverter { get; }
    }
}
