// Written from its callers (MsGraphPaginatedBatcher; 102's batch collectors): the batch error policy
// with the plain rules of BatcherPolicy and no minimal retry wait (RetryAfterBatcherPolicy has one).
namespace Ellavan.Common.MicrosoftGraph
{
    public class DefaultBatcherPolicy : BatcherPolicy
    {
        public DefaultBatcherPolicy(BatcherPolicySettings policySettings = null) : base(policySettings)
        {
        }
    }
}
