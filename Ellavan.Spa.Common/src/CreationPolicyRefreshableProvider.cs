// Written from its callers (147's host and container BackgroundTaskManagerProxy): a refreshable
// provider over a creation policy, missing from the tree. The value is created on the first Get and
// kept; Refresh creates it anew, so a later Get sees what the policy gives then.
using Ellavan.Common.Sit.CreationPolicy;

namespace Ellavan.Spa.Common
{
    public class CreationPolicyRefreshableProvider<T> : IRefreshableProvider<T>
    {
        private readonly ICreationPolicy<T> creationPolicy;
        private readonly object sync = new object();
        private bool created;
        private T value;

        public CreationPolicyRefreshableProvider(ICreationPolicy<T> creationPolicy)
        {
            this.creationPolicy = Ellavan.Common.Sit.Throw.IfNullElseReturn(creationPolicy, nameof(creationPolicy));
        }

        public T Get()
        {
            lock (sync)
            {
                if (!created)
                {
                    value = creationPolicy.Create();
                    created = true;
                }
                return value;
            }
        }

        public void Refresh()
        {
            lock (sync)
            {
                value = creationPolicy.Create();
                created = true;
            }
        }
    }
}
