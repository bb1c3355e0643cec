/*
 * Provides the container database facade only after checking, on each Get call, that the database
 * is available, using the stored cancellation token. Any exception from that check, of any type,
 * is rethrown as AbortOperationException. The new exception carries a formatted message naming the
 * database provider and keeps the original as its inner exception.
 */
using System;
using Ellavan.Common.Sit.Database;
using Ellavan.Common.Sit.Manager.Properties;
using Ellavan.Common.Sit.OperationService.Exceptions;
using Ellavan.Common.Sit.Provider;

namespace Ellavan.Common.Sit.Manager.Database
{
    public class ThrowingAbortOperationExceptionDatabaseFacadeProviderProxy :
        IProvider<IContainerDatabaseFacade>
    {
        private readonly IContainerDatabaseFacade target;
        private readonly Cancellation.ICancellationToken cancellationToken;

        public ThrowingAbortOperationExceptionDatabaseFacadeProviderProxy(IContainerDatabaseFacade target, Cancellation.ICancellationToken cancellationToken)
        {
            Throw.IfNull(target, nameof(target));
            Throw.IfNull(cancellationToken, nameof(cancellationToken));

            this.target = target;
            this.cancellationToken = cancellationToken;
        }

        public IContainerDatabaseFacade Get()
        {
            try
            {
                target.ThrowIfDatabaseIsNotAvailable(cancellationToken);
            }
            catch (Exception ex)
            {
                throw new AbortOperationException(string.Format(Resources.FailedToGetValueFromProviderMessageFormat,
                    Resources.DatabaseProviderName), ex);
            }

            // The same wrapped facade is returned on every call; no new instance is made.
            return target;
        }
    }
}
