/*
 * Wraps a collect consumer and the consumers reachable from it in decorators that share one
 * logger, so that every object handed out along the chain is wrapped again. Control flows from the
 * collect decorator to the farm, membership and principal decorators, from the farm decorator to
 * the web application decorator, and from that to the site collection decorator. Each decorator
 * forwards to the instance it holds.
 */
using Common.Logging;

using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Objects;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Consumer;
using Ellavan.Spa.Common.Diagnostic;


namespace Ellavan.Spa.Sit.Collect.Consumer.Diagnostic
{
    internal partial class CollectConsumerExecutionTracingDecorator : ICollectConsumer
    {
        private readonly ICollectConsumer _instance;

        private readonly ILog _logger;

        /// <summary>
        /// The logger is checked before the instance, so if both are null the exception names
        /// logger. The other decorators check instance first.
        /// </summary>
        public CollectConsumerExecutionTracingDecorator(ICollectConsumer instance, ILog logger)
        {
            _logger = Throw.IfNullElseReturn(logger, nameof(logger));
            _instance = Throw.IfNullElseReturn(instance, nameof(instance));
        }

        /// <summary>
        /// Passes the wrapped Dispose and its name to ExecuteActionTracingExecutionTime instead of
        /// calling it directly.
        /// </summary>
        public void Dispose()
        {
            this.ExecuteActionTracingExecutionTime(_instance.Dispose, nameof(_instance.Dispose));
        }

        /// <summary>
        /// These overloads are chosen at compile time by the static type of the argument. Each
        /// returns a new decorator that gets this object's logger, so the whole chain writes to the
        /// same log.
        /// </summary>
        private IFarmConsumer Decorate(IFarmConsumer instance)
        {
            return new FarmConsumerExecutionTracingDecorator(instance, _logger);
        }

        private IMembershipConsumer Decorate(IMembershipConsumer instance)
        {
            return new MembershipConsumerExecutionTracingDecorator(instance, _logger);
        }

        private IPrincipalConsumer Decorate(IPrincipalConsumer instance)
        {
            return new PrincipalConsumerExecutionTracingDecorator(instance, _logger);
        }
    }

    internal partial class FarmConsumerExecutionTracingDecorator : IFarmConsumer
    {
        private readonly IFarmConsumer _instance;

        private readonly ILog _logger;

        public FarmConsumerExecutionTracingDecorator(IFarmConsumer instance, ILog logger)
        {
            _instance = Throw.IfNullElseReturn(instance, nameof(instance));
            _logger = Throw.IfNullElseReturn(logger, nameof(logger));
        }

        /// <summary>
        /// Decorates the given web application consumer with the shared logger, carrying the
        /// wrapping one level further down.
        /// </summary>
        private IWebApplicationConsumer GetWebApplicationConsumerImpl(IWebApplicationConsumer instance)
        {
            return new WebApplicationConsumerExecutionTracingDecorator(instance, _logger);
        }

        /// <summary>
        /// Calls the wrapped Dispose directly, without the timing wrapper that the collect
        /// decorator's Dispose uses.
        /// </summary>
        private void DisposeImpl()
        {
            _instance.Dispose();
        }
    }

    internal partial class MembershipConsumerExecutionTracingDecorator :
        IMembershipConsumer
    {
        private readonly IMembershipConsumer _instance;

        private readonly ILog _logger;

        public MembershipConsumerExecutionTracingDecorator(IMembershipConsumer instance, ILog logger)
        {
            _instance = Throw.IfNullElseReturn(instance, nameof(instance));
            _logger = Throw.IfNullElseReturn(logger, nameof(logger));
        }
    }

    internal partial class PrincipalConsumerExecutionTracingDecorator : IPrincipalConsumer
    {
        private readonly IPrincipalConsumer _instance;

        private readonly ILog _logger;

        public PrincipalConsumerExecutionTracingDecorator(IPrincipalConsumer instance, ILog logger)
        {
            _instance = Throw.IfNullElseReturn(instance, nameof(instance));
            _logger = Throw.IfNullElseReturn(logger, nameof(logger));
        }
    }

    internal partial class SiteCollectionConsumerExecutionTracingDecorator : ISiteCollectionConsumer
    {
        private readonly ISiteCollectionConsumer _instance;

        private readonly ILog _logger;

        public SiteCollectionConsumerExecutionTracingDecorator(
            ISiteCollectionConsumer instance,
            ILog logger)
        {
            _instance = Throw.IfNullElseReturn(instance, nameof(instance));
            _logger = Throw.IfNullElseReturn(logger, nameof(logger));
        }

        /// <summary>
        /// Returns the wrapped instance's user consumer as is, without wrapping it in a decorator.
        /// </summary>
        private ISharePointUserConsumer GetSharePointUserConsumerImpl()
        {
            return _instance.GetSharePointUserConsumer();
        }
    }

    internal partial class WebApplicationConsumerExecutionTracingDecorator : IWebApplicationConsumer
    {
        private readonly IWebApplicationConsumer _instance;

        private readonly ILog _logger;

        public WebApplicationConsumerExecutionTracingDecorator(IWebApplicationConsumer instance, ILog logger)
        {
            _instance = Throw.IfNullElseReturn(instance, nameof(instance));
            _logger = Throw.IfNullElseReturn(logger, nameof(logger));
        }

        /// <summary>
        /// Gives the site collection consumer the same logger, so its calls are logged to the same
        /// place as the web application's.
        /// </summary>
        private ISiteCollectionConsumer GetSiteCollectionConsumerImpl(ISiteCollectionConsumer instance)
        {
            return new SiteCollectionConsumerExecutionTracingDecorator(instance, _logger);
        }
    }
}
