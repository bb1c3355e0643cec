/*
 * Splits a report tree into sections. The root's first child holds details, links and security as
 * its own first three children, and every other child of the root or of that first child is
 * collected as additional policy. The root needs at least one child, and that child needs at least
 * three.
 */
namespace Ellavan.ADA.GroupPolicy.ObjectParsing
{
    internal class GroupPolicyItemContainerParser
    {
        internal GroupPolicyItemContainer Parse(GroupPolicyItem groupPolicyItem)
        {
            var gpContainer = new GroupPolicyItemContainer();

            var detailsItem = groupPolicyItem.Children[0];
            gpContainer.GeneralDetails = detailsItem.Children[0];
            gpContainer.GeneralLinks = detailsItem.Children[1];
            gpContainer.GeneralSecurity = detailsItem.Children[2];

            //all children of gpoItem except detailsItem is additional policies
            foreach (var item in groupPolicyItem.Children)
            {
                // Items are compared with !=, so each root child other than the details item is
                // added.
                if (item != detailsItem)
                    gpContainer.OtherPolicy.Add(item);
            }

            //some additional policies may be stored as children in detailsItem
            foreach (var item in detailsItem.Children)
            {
                if (item != gpContainer.GeneralDetails &&
                    item != gpContainer.GeneralLinks &&
                    item != gpContainer.GeneralSecurity)
                {
                    gpContainer.OtherPolicy.Add(item);
                }
            }

            return gpContainer;
        }
    }
}
