/*
 * Records a single parent-child link as two int values; nothing here checks that they differ or
 * refer to existing items.
 */
namespace Ellavan.SQLA.Sit.ObjectModel
{
    public class WsRelation
    {
        private int m_parent;
        public int Parent
        {
            get
            {
                return m_parent;
            }
            set
            {
                m_parent = value;
            }
        }
        /// <summary>
        /// Defaults to zero when never set, like Parent.
        /// </summary>
        private int m_child;
        public int Child
        {
            get
            {
                return m_child;
            }
            set
            {
                m_child = value;
            }
        }
    }
}
