using System.Collections.Generic;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common.Logging;
using Ellavan.Auditing.Services.EllavanLogging;

namespace Ellavan.ADA.Workflow
{
    /// <summary>
    /// A CompositeChangeHandler that continues to process changes in a setup of change handlers when an error has occured.
    /// Only the handlers used directly by the workplan or created by its ChangeHandlerFactory are to be aggregated 
    /// in this one, because the handlers are always disposed in the way that their inners are NOT disposed.
    /// </summary>
    public partial class SafeCompositeChangeHandler : IChangeHandler
    {
        private readonly ILogger _logger;
        private readonly string _domainName;
        private readonly List<IChangeHandler> _handlers = new List<IChangeHandler>();
        /// <summary>
        /// Defaults to ActiveDirectory when the handlers-only constructor is used, which also
        /// leaves the logger and domain null.
        /// </summary>
        private readonly ChangeProviderType _providerType = ChangeProviderType.ActiveDirectory;

        public SafeCompositeChangeHandler(IEnumerable<IChangeHandler> handlers)
        {
            // The handlers are copied into a private list, so later changes to the caller's
            // sequence do not affect this handler.
            _handlers.AddRange(handlers);
        }
        public SafeCompositeChangeHandler(IEnumerable<IChangeHandler> handlers, ChangeProviderType providerType, ILogger logger, string domainName = null)
            : this(handlers)
        {
            _logger = logger;
            _providerType = providerType;
            _domainName = domainName;
        }
    }
}
