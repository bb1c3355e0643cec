// The product's Group Policy reporting library (assembly Ellavan.ADA.GroupPolicyReportingLibrary),
// not in the tree: written from its callers in Ellavan.ADA.GroupPolicy, with only the members they
// call. The report labels are the strings of GroupPolicyReportingResources.resx.
using System;
using System.Resources;

namespace GPReportingLib
{
    /// <summary>
    /// Gives the labels of the Group Policy report, by the names in
    /// <see cref="GroupPolicyReportingResourceManagerConst"/>.
    /// </summary>
    public interface IGroupPolicyReportGenerator
    {
        ResourceManager ResourceManager { get; }
    }

    public static class GroupPolicyReportingResourceManager
    {
        public static readonly ResourceManager Instance =
            new ResourceManager("GPReportingLib.GroupPolicyReportingResources", typeof(GroupPolicyReportingResourceManager).Assembly);
    }

    public class GroupPolicyReportGenerator : IGroupPolicyReportGenerator
    {
        /// <summary>
        /// Makes the report of the policy with the given id; the Group Policy Management Console
        /// that writes it is not part of this library, so the factory is only kept here.
        /// </summary>
        public static readonly Func<Guid, string> GuidReportFactory = null;

        private readonly Func<Guid, string> reportFactory;

        public GroupPolicyReportGenerator(Func<Guid, string> reportFactory)
        {
            this.reportFactory = reportFactory;
        }

        public ResourceManager ResourceManager
        {
            get { return GroupPolicyReportingResourceManager.Instance; }
        }
    }
}
