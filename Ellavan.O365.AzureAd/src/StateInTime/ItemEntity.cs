/*
 * Holds an item's id, its session and a name; ItemId and the Session setter are internal, so
 * outside this assembly only ItemName can be set.
 */
namespace Ellavan.O365.AzureAd.StateInTime
{
    public class ItemEntity: DatabaseEntity
    {
        private int itemId;
        private SessionEntity session;
        private string itemName;

        internal int ItemId
        {
            get { return itemId; }
            set { itemId = value; }
        }

        public SessionEntity Session
        {
            get { return session; }
            internal set { session = value; }
        }

        public string ItemName
        {
            get { return itemName; }
            set { itemName = value; }
        }
    }
}
