/*
 * Database variant of the struct builder that converts HTML characters and tags in setting values
 * and in every computed item path, so container lookups also compare converted paths.
 */
namespace Ellavan.ADA.GroupPolicy
{
    using Ellavan.ADA.Common;
    using Ellavan.ADA.GroupPolicy.ObjectParsing;

    internal class GroupPolicyStructBuilderDB : GroupPolicyStructBuilder
    {
        public override void ProcessNode(GroupPolicySetting setting)
        {
            setting.Values = HtmlConverter.ConvertHtmlCharsAndTags(setting.Values);
            base.ProcessNode(setting);
        }

        protected override string GetItemPath(GroupPolicyItem item)
        {
            return HtmlConverter.ConvertHtmlCharsAndTags(base.GetItemPath(item));
        }
    }
}
