/*
 * Adds a fluent way to wrap a container database facade in the provider proxy, which checks
 * availability and turns failures into AbortOperationException.
 */
using Ellavan.Common.Sit.Cancellation;
using Ellavan.Common.Sit.Database;
using Ellavan.Common.Sit.Manager.Database;
using Ellavan.Common.Sit.Provider;

namespace Ellavan.Common.Sit.Manager
{
    public static class Extensions
    {
        public static IProvider<IContainerDatabaseFacade> AddThrowingAbortOperationExceptionProvider(
            this IContainerDatabaseFacade target, Cancellation.ICancellationToken cancellationToken)
        {
            return new ThrowingAbortOperationExceptionDatabaseFacadeProviderProxy(target, cancellationToken);
        }
    }
}
