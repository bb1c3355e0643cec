/*
 * Visitor base for group policy items in which every overload is empty, so a subclass overrides
 * only the node kinds it handles. Each item's ProcessNode picks the overload that matches its own
 * type.
 */
namespace Ellavan.ADA.GroupPolicy
{
    public abstract class GroupPolicyItemsProcessor
    {       
        public virtual void ProcessNode(GroupPolicyItem item)
        {
        }

        public virtual void ProcessNode(GroupPolicySection section)
        {         
        }

        public virtual void ProcessNode(GroupPolicyContainer container)
        {
        }

        public virtual void ProcessNode(GroupPolicyTableInfo tableInfo)
        {            
        }

        public virtual void ProcessNode( GroupPolicySetting setting )
        {
        }
    }
}
