/*
 * Base node of a tree of group policy items. Each node has a name, a parent link and a lazily
 * created child list that keeps parent links in step with membership. Nodes are visited through
 * ProcessNode, and the path helpers walk parent links up to the root.
 */
using System.Collections.Generic;

namespace Ellavan.ADA.GroupPolicy
{
    public abstract class GroupPolicyItem
    {
        private GroupPolicyItemCollection children;
        private GroupPolicyItem parent;
        private string caption = string.Empty;

        public GroupPolicyItem()
        {
        }

        /// <summary>
        /// parent must not be null; this item is appended to its children and linked back to it.
        /// </summary>
        public GroupPolicyItem(GroupPolicyItem parent)
        {
            parent.Children.Add(this);
            Parent = parent;
        }

        public IList<GroupPolicyItem> Children
        {
            get
            {
                if (children == null)
                {
                    children = new GroupPolicyItemCollection(this);
                }
                
                return children; 
            }  
        }

        public GroupPolicyItem Parent
        {
            get { return parent; }
            set { parent = value; }
        }

        /// <summary>
        /// Here this is typed as GroupPolicyItem, so the processor's general overload is chosen;
        /// subclasses override this to reach their own overload.
        /// </summary>
        public virtual void ProcessNode(GroupPolicyItemsProcessor processor)
        {
            processor.ProcessNode(this);
        }

        public string Name
        {
            get { return this.caption; }
            set { this.caption = value; }
        }

        public string GetItemPath()
        {
            string result = string.Empty;

            // Empty names are skipped, and so is any node without a parent, so the root's name
            // never appears. For root R, child A, an unnamed grandchild and B below that, B yields
            // "A -> B".
            for ( GroupPolicyItem currentElement = this; currentElement != null; currentElement = currentElement.Parent )
            {
                if( !string.IsNullOrEmpty( currentElement.Name ) && currentElement.Parent != null )
                {
                    result = string.IsNullOrEmpty( result ) ? currentElement.Name :
                                                              string.Format( "{0} -> {1}", currentElement.Name, result );
                }
            }

            return result;
        }

        public string GetNotEmptyParentName()
        {
            string result = string.Empty;

            // The search starts at the item itself and can reach the root; the result is an empty
            // string if no name is set anywhere.
            for ( GroupPolicyItem currentItem = this; currentItem != null; currentItem = currentItem.Parent )
            {
                if ( !string.IsNullOrEmpty( currentItem.Name ) )
                {
                    result = currentItem.Name;
                    break;
                }
            }

            return result;
        }
    }
}
