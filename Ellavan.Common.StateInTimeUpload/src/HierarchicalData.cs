/*
 * Mutable holder for a property name, a Node tree, a session and an item, so the four can travel
 * together. PermissionSnapshotUploaderContext.Append forwards it to the bulk copy manager
 * unchanged. Each field stays null until it is set.
 */
namespace Ellavan.Common.StateInTimeUpload
{
    public class HierarchicalData
    {
        #region Fields

        string property;
        Node data;
        IConfRepSession session;
        IConfRepItem item;

        #endregion

        #region Public methods

        public string Property
        {
            get { return this.property; }
            set { this.property = value; }
        }

        public Node Data
        {
            get { return this.data; }
            set { this.data = value; }
        }

        public IConfRepSession Session
        {
            get { return this.session; }
            set { this.session = value; }
        }

        public IConfRepItem Item
        {
            get { return this.item; }
            set { this.item = value; }
        }

        #endregion
    }
}
