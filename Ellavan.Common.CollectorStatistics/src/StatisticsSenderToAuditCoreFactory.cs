/*
 * Builds statistics senders that send through AuditCore, adding the timing decorator when a
 * performance callback is supplied. The public constructor uses the library's node factory and a
 * processor opened on the "ServiceControllerEndpoint" endpoint. The internal constructor takes
 * both factories directly. Each CreateSender call returns a new sender that shares the stored
 * factories and callbacks.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Ellavan.AuditCore;

namespace Ellavan.Common.CollectorStatistics
{
    using Interface;

    public class StatisticsSenderToAuditCoreFactory : IStatisticsSenderFactory
    {
        readonly Func<IRequestProcessor> _requestProcessorFactory;
        readonly Func<string, string, IACNode> _nodeFactory;
        readonly Action<string> _resultLogAction;
        readonly Action<string> _requestLogAction;
        readonly Action<string> _performanceAction;

        /// <summary>
        /// Sends to the "ServiceControllerEndpoint" service through the broker (the form 141 calls).
        /// </summary>
        public StatisticsSenderToAuditCoreFactory(
            Action<string> resultLogAction,
            Action<string> requestLogAction,
            Action<string> performanceAction = null)
            : this(ACNodeFactory.CreateNode, CreateProcessor, resultLogAction, requestLogAction, performanceAction)
        {
        }

        /// <summary>
        /// Accepting both factories here lets node creation and request processing be replaced.
        /// Every argument is stored as given, with no null checks.
        /// </summary>
        internal StatisticsSenderToAuditCoreFactory(
            Func<string, string, IACNode> nodeFactory,
            Func<IRequestProcessor> processorFactory,
            Action<string> resultLogAction,
            Action<string> requestLogAction,
            Action<string> performanceAction = null)
        {
            _nodeFactory = nodeFactory;
            _requestProcessorFactory = processorFactory;
            _resultLogAction = resultLogAction;
            _requestLogAction = requestLogAction;
            _performanceAction = performanceAction;
        }

        public IStatisticsSender CreateSender()
        {
            // The decorator is added only when a performance callback exists, because its
            // constructor throws ArgumentNullException on a null callback.
            if(_performanceAction != null)
            {
                return new StatisticsSenderToAuditCoreDecorator(
                    new StatisticsSenderToAuditCore(_nodeFactory, _requestProcessorFactory, _resultLogAction, _requestLogAction),
                    _performanceAction);
            }

            // Without a performance callback, the plain sender is returned and no timing is done.
            return new StatisticsSenderToAuditCore(_nodeFactory, _requestProcessorFactory, _resultLogAction, _requestLogAction);
        }
        
        /// <summary>
        /// Opens a processor for the "ServiceControllerEndpoint" endpoint, once per send.
        /// </summary>
        [ExcludeFromCodeCoverage]
        static IRequestProcessor CreateProcessor()
        {
            return CServiceClient.OpenACService("ServiceControllerEndpoint");
        }
    }
}
