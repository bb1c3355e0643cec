/*
 * Immutable pairing of a collected AvailableLink with a sharing object id string; both values are
 * stored as given, without null checks.
 */
using Ellavan.O365.Spa.Sit.Collect.ObjectModel;

namespace Ellavan.O365.Spa.Sit.Snapshot.Adapter.Entity
{
    public class AvailableLinkWithSharingObjectId
    {
        private readonly string _sharingObjectId;
        private readonly AvailableLink _availableLink;

        public AvailableLinkWithSharingObjectId(string sharingObjectId, AvailableLink availableLink)
        {
            _sharingObjectId = sharingObjectId;
            _availableLink = availableLink;
        }

        public string SharingObjectId => _sharingObjectId;

        public AvailableLink AvailableLink => _availableLink;
    }
}
