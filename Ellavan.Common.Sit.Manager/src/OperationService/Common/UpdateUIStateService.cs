/*
 * Runs a UI state update as an operation: OperationCore calls UpdateState on the facade supplied
 * at construction, and the log, key and attempt storage go to OperationServiceCore.
 */
using System;
using Ellavan.Common.Sit.Cancellation;
using Ellavan.Common.Sit.OperationService;
using Ellavan.Common.Sit.OperationService.Attempts;
using Ellavan.Common.Sit.OperationService.Keys;
using Ellavan.Common.Sit.Storage;
using Ellavan.Common.Sit.UI;

namespace Ellavan.Common.Sit.Manager.OperationService.Common
{
    public class UpdateUIStateService : OperationServiceCore
    {
        readonly IUIFacade _uiFacade;

        public UpdateUIStateService(
            IUIFacade uiFacade,
            ILog log,
            OperationKey key,
            IStorage<Attempt> currentAttemptStorage)
            : base(log, key, currentAttemptStorage)
        {
            _uiFacade = uiFacade ?? throw new ArgumentNullException("uiFacade");
        }

        protected override void OperationCore(ICancellationToken cancellationToken)
        {
            // The cancellation token is not passed to the facade, so this call has no cancellation
            // point of its own.
            _uiFacade.UpdateState();
        }
    }
}
