/*
 * Holds the snapshot state that is kept in the metadata file.
 */
namespace Ellavan.O365.ExchangeOnline.StateInTime
{
    public class SnapshotMetadata
    {
        public SnapshotState State { get; set; }
    }
}
