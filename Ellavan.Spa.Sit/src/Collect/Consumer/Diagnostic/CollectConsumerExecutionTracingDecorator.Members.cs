// The interface members of the collect consumers' execution-time tracing decorators and the tracing
// helper they call (ExecuteActionTracingExecutionTime), lost from CollectConsumerExecutionTracingDecorator.cs
// and written from it: each member times the wrapped consumer's call and hands out the child consumers
// through the file's own Decorate / ...Impl methods.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Objects;
using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Objects.Principals;
using Ellavan.Spa.Common.Diagnostic;
using Ellavan.Spa.Sit.Collect.PrincipalProcessor;

namespace Ellavan.Spa.Common.Diagnostic
{
    internal static class ExecutionTimeTracing
    {
        /// <summary>Runs the action and traces how long the caller's member took.</summary>
        public static void ExecuteActionTracingExecutionTime(this object caller, Action action, string memberName)
        {
            caller.ExecuteFuncTracingExecutionTime(() => { action(); return 0; }, memberName);
        }

        public static T ExecuteFuncTracingExecutionTime<T>(this object caller, Func<T> func, string memberName)
        {
            var watch = Stopwatch.StartNew();
            try
            {
                return func();
            }
            finally
            {
                global::Common.Logging.LogManager.GetLogger(caller.GetType())
                    .DebugFormat("{0}.{1}: {2} ms", caller.GetType().Name, memberName, watch.ElapsedMilliseconds);
            }
        }
    }
}

namespace Ellavan.Spa.Sit.Collect.Consumer.Diagnostic
{
    internal partial class CollectConsumerExecutionTracingDecorator
    {
        public IFarmConsumer GetFarmConsumer(STFarm farm) =>
            Decorate(this.ExecuteFuncTracingExecutionTime(() => _instance.GetFarmConsumer(farm), nameof(GetFarmConsumer)));

        public IPrincipalConsumer GetPrincipalConsumer() =>
            Decorate(this.ExecuteFuncTracingExecutionTime(() => _instance.GetPrincipalConsumer(), nameof(GetPrincipalConsumer)));

        public IMembershipConsumer GetMembershipConsumer() =>
            Decorate(this.ExecuteFuncTracingExecutionTime(() => _instance.GetMembershipConsumer(), nameof(GetMembershipConsumer)));
    }

    internal partial class FarmConsumerExecutionTracingDecorator
    {
        public IWebApplicationConsumer GetWebApplicationConsumer(STWebApplication webApplication, IDictionary<string, int> snapshotAlternateUrlIdMap) =>
            GetWebApplicationConsumerImpl(this.ExecuteFuncTracingExecutionTime(() => _instance.GetWebApplicationConsumer(webApplication, snapshotAlternateUrlIdMap), nameof(GetWebApplicationConsumer)));

        public void Dispose() => DisposeImpl();
    }

    internal partial class MembershipConsumerExecutionTracingDecorator
    {
        public void Put(MRelation instance) => this.ExecuteActionTracingExecutionTime(() => _instance.Put(instance), nameof(Put));

        public void Put(IEnumerable<MRelation> instance) => this.ExecuteActionTracingExecutionTime(() => _instance.Put(instance), nameof(Put));
    }

    internal partial class PrincipalConsumerExecutionTracingDecorator
    {
        public void Put(MPrincipal instance) => this.ExecuteActionTracingExecutionTime(() => _instance.Put(instance), nameof(Put));

        public void Put(IEnumerable<MPrincipal> instance) => this.ExecuteActionTracingExecutionTime(() => _instance.Put(instance), nameof(Put));
    }

    internal partial class SiteCollectionConsumerExecutionTracingDecorator
    {
        public void Put(SiteContentObject instance) => this.ExecuteActionTracingExecutionTime(() => _instance.Put(instance), nameof(Put));

        public void Dispose() => this.ExecuteActionTracingExecutionTime(_instance.Dispose, nameof(Dispose));

        public ISharePointUserConsumer GetSharePointUserConsumer() => GetSharePointUserConsumerImpl();
    }

    internal partial class WebApplicationConsumerExecutionTracingDecorator
    {
        public ISiteCollectionConsumer GetSiteCollectionConsumer(STSiteCollection siteCollection, IEnumerable<SharePointGroup> groupProvider) =>
            GetSiteCollectionConsumerImpl(this.ExecuteFuncTracingExecutionTime(() => _instance.GetSiteCollectionConsumer(siteCollection, groupProvider), nameof(GetSiteCollectionConsumer)));
    }
}
