/*
 * Section node of the group policy item tree; ProcessNode hands it to the visiting processor.
 */
namespace Ellavan.ADA.GroupPolicy
{
    public class GroupPolicySection : GroupPolicyItem
    {
        public override void ProcessNode(GroupPolicyItemsProcessor processor)
        {
            processor.ProcessNode(this);
        }
    }
}
