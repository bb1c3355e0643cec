/*
 * A list item that records its sharing: a SharingDocId and the links available on the item.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Ellavan.O365.Spa.Sit.Collect.ObjectModel
{
    public class SharingLink : ListItem
    {
        public SharingLink(string identity, string id) : base(identity, id)
        {
            // The collection starts empty, so links can be added without a null check, though the
            // public setter can still replace it.
            AvailableLinks = new Collection<AvailableLink>();
        }

        /// <summary>
        /// Format is guid-listId-listItemId-fileUniqueId.
        /// </summary>
        public string SharingDocId { get; set; }

        public ICollection<AvailableLink> AvailableLinks { get; set; }
    }
}
