using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.OperationService.Common;
using Ellavan.Common.Sit.OperationService.Messaging;
using Ellavan.Common.Sit.OperationService.Keys;
using Ellavan.Common.Sit.OperationService.Tracer;
using Ellavan.Common.Sit.Provider;
using Ellavan.Common.Sit.Tracer;

namespace Ellavan.Common.Sit.OperationService
{
    /// <summary>
    /// Extension methods related to OperationService.
    /// </summary>
    public static class Extensions
    {
        #region Operation Keys

        /// <summary>
        /// Converts operation name to common operation key.
        /// </summary>
        /// <param name="operationName">Operation name.</param>
        /// <returns>Common operation key.</returns>
        public static CommonOperationKey ToCommonOperationKey(this string operationName)
        {
            // Only wraps the name. Empty or null names are passed on to the key constructor
            // unchanged.
            return new CommonOperationKey(operationName);
        }

        /// <summary>
        /// Converts operation name and container key to container operation key.
        /// </summary>
        /// <param name="operationName">Operaion name.</param>
        /// <param name="containerKey">Container key.</param>
        /// <returns>Container operation key.</returns>
        public static ContainerOperationKey ToContainerOperationKey(this string operationName,
            ContainerKey containerKey)
        {
            // Equality of the resulting key needs both the operation name and the container key to
            // match.
            return new ContainerOperationKey(operationName, containerKey);
        }

        /// <summary>
        /// Converts operation name and item key to item operation key.
        /// </summary>
        /// <param name="operationName">Operation name.</param>
        /// <param name="itemKey">Item key.</param>
        /// <returns>Item operation key.</returns>
        public static ItemOperationKey ToItemOperationKey(this string operationName,
            ItemKey itemKey)
        {
            // Equality of the resulting key needs both the operation name and the item key to
            // match.
            return new ItemOperationKey(operationName, itemKey);
        }

        #endregion

        #region Operation Result

        /// <summary>
        /// Gets whether operation finished successfully.
        /// </summary>
        /// <param name="operationResult">Operation result.</param>
        /// <returns>True - Operation finished successfully; False - Otherwise.</returns>
        public static bool IsSucceeded(this OperationResult operationResult)
        {
            // Plain enum comparison, so each of these checks is true for exactly one
            // OperationResult value.
            return operationResult == OperationResult.Succeeded;
        }

        /// <summary>
        /// Gets whether operation was cancelled.
        /// </summary>
        /// <param name="operationResult">Operation result.</param>
        /// <returns>True - Operation was cancelled; False - Otherwise.</returns>
        public static bool IsCancelled(this OperationResult operationResult)
        {
            return operationResult == OperationResult.Cancelled;
        }

        /// <summary>
        /// Gets whether operation was aborted.
        /// </summary>
        /// <param name="operationResult">Operation result.</param>
        /// <returns>True - Operation was aborted; False - Otherwise.</returns>
        public static bool IsAborted(this OperationResult operationResult)
        {
            return operationResult == OperationResult.Aborted;
        }

        /// <summary>
        /// Gets whether operation failed.
        /// </summary>
        /// <param name="operationResult">Operation result.</param>
        /// <returns>True - Operation failed; False - Otherwise.</returns>
        public static bool IsFailed(this OperationResult operationResult)
        {
            return operationResult == OperationResult.Failed;
        }

        /// <summary>
        /// Gets whether operation is unknown.
        /// </summary>
        /// <param name="operationResult">Operation result.</param>
        /// <returns>True - Operation is unknown; False - Otherwise.</returns>
        public static bool IsUnknown(this OperationResult operationResult)
        {
            return operationResult == OperationResult.Unknown;
        }

        /// <summary>
        /// Gets whether message is OperationFinished with result Succeeded
        /// </summary>
        /// <param name="message">message to check</param>
        /// <returns>true if result is Succeeded</returns>
        public static bool IsSuccededOperationMessage(this Message message)
        {
            // Any message that is not an OperationFinishedMessage, including null, yields false
            // instead of throwing.
            var operationMessage = message as OperationFinishedMessage;
            if (operationMessage is null)
            {
                return false;
            }

            // Only the Result field decides the outcome. Other message content is ignored.
            return operationMessage.Result == OperationResult.Succeeded;
        }
        /// <summary>
        /// Gets whether message is OperationFinished with result Failed
        /// </summary>
        /// <param name="message">message to check</param>
        /// <returns>true if result is Failed</returns>
        public static bool IsFailedOperationMessage(this Message message)
        {
            // A null message or one of another type yields false, the same as in the succeeded
            // check.
            var operationMessage = message as OperationFinishedMessage;
            if (operationMessage is null)
            {
                return false;
            }

            return operationMessage.Result == OperationResult.Failed;
        }
        /// <summary>
        /// Gets whether message is OperationFinished with result Aborted
        /// </summary>
        /// <param name="message">message to check</param>
        /// <returns>true if result is Aborted</returns>
        public static bool IsAbortedOperationMessage(this Message message)
        {
            // A null message or one of another type yields false, the same as in the succeeded
            // check.
            var operationMessage = message as OperationFinishedMessage;
            if (operationMessage is null)
            {
                return false;
            }

            return operationMessage.Result == OperationResult.Aborted;
        }

        #endregion

        #region Tracer

        /// <summary>
        /// Decorates tracer to add common operation key to tracer messages.
        /// </summary>
        /// <param name="tracer">Tracer.</param>
        /// <param name="commonOperationKey">Common operation key.</param>
        /// <returns>Decorated tracer.</returns>
        public static ITracer Decorate(
            this ITracer tracer,
            CommonOperationKey commonOperationKey)
        {
            // Each call wraps the given tracer in a new decorator. Calling Decorate on an already
            // decorated tracer stacks the decorators.
            return new TracerMessageDecorator(tracer, commonOperationKey);
        }

        /// <summary>
        /// Decorates tracer to add container operation key to tracer messages.
        /// </summary>
        /// <param name="tracer">Tracer.</param>
        /// <param name="containerOperationKey">Container operation key.</param>
        /// <returns>Decorated tracer.</returns>
        public static ITracer Decorate(this ITracer tracer,
            ContainerOperationKey containerOperationKey)
        {
            // Same decorator type as the common-key overload. Only the key passed in differs.
            return new TracerMessageDecorator(tracer, containerOperationKey);
        }

        /// <summary>
        /// Decorates tracer to add item operation key to tracer messages.
        /// </summary>
        /// <param name="tracer">Tracer.</param>
        /// <param name="itemOperationKey">Item operation key.</param>
        /// <returns>Decorated tracer.</returns>
        public static ITracer Decorate(this ITracer tracer,
            ItemOperationKey itemOperationKey)
        {
            // Same decorator type as the common-key overload. Only the key passed in differs.
            return new TracerMessageDecorator(tracer, itemOperationKey);
        }

        #endregion

        #region Provider

        /// <summary>
        /// Adds proxy that throws abort operation exception to provider.
        /// </summary>
        /// <typeparam name="T">Target type.</typeparam>
        /// <param name="target">Target provider.</param>
        /// <param name="providerName">Name of provider for exception message</param>
        /// <returns>Provider proxy that throws abort operation exception.</returns>
        public static IProvider<T> AddThrowingAbortOperationExceptionProxy<T>(
            this IProvider<T> target,
            string providerName)
        {
            // Returns a new proxy around the target. The target itself is not changed, so callers
            // must use the returned provider.
            return new ThrowingAbortOperationExceptionProviderProxy<T>(target, providerName);
        }

        /// <summary>
        /// Adds proxy that throws abort operation exception to provider.
        /// </summary>
        /// <typeparam name="T">Target type.</typeparam>
        /// <param name="target">Target provider.</param>
        /// <param name="providerName">Name of provider for exception message</param>
        /// <returns>Provider proxy that throws abort operation exception.</returns>
        public static IProvider<TContext, T> AddThrowingAbortOperationExceptionProxy<TContext, T>(
            this IProvider<TContext, T> target,
            string providerName)
        {
            // Context-aware counterpart of the single-type overload. The providerName is only used
            // for the exception message.
            return new ThrowingAbortOperationExceptionProviderProxy<TContext, T>(target, providerName);
        }

        #endregion
    }
}
