/*
 * Item node whose ProcessNode passes itself as a container, so processors reach their container
 * overload instead of the general one.
 */
namespace Ellavan.ADA.GroupPolicy
{
    public class GroupPolicyContainer : GroupPolicyItem
    {       
        public GroupPolicyContainer()
        {
        }

        public GroupPolicyContainer(GroupPolicyItem parent) : base(parent)
        {
        }

        public override void ProcessNode(GroupPolicyItemsProcessor processor)
        {
            processor.ProcessNode(this);
        }
    }
}
