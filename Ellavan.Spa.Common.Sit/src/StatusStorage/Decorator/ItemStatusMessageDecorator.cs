/*
 * Formats item-level messages before they reach a wrapped IItemStatus. Error-like texts (sourced
 * AddError, AddCollectError and AddCollectFailed) go through formatErrorMessage, and sourced
 * AddWarning and AddCollectWarning go through formatWarningMessage. Unsourced AddError and
 * AddWarning, Clear, AddCollectFinished, IsCollectFinished and the two clear calls are forwarded
 * untouched. CommonStatusMessageDecorator.GetItemStatus creates these with its own formatters.
 */
using System;

namespace Ellavan.Spa.Common.Sit.StatusStorage.Decorator
{
    internal class ItemStatusMessageDecorator : IItemStatus, IStatusClient
    {
        private IItemStatus itemStatus;

        private Func<string, string> formatErrorMessage;

        private Func<string, string> formatWarningMessage;

        /// <summary>
        /// As in the other message decorators, arguments are stored without checks, so a null
        /// formatter fails only when a formatting member is called.
        /// </summary>
        public ItemStatusMessageDecorator(IItemStatus itemStatus, Func<string, string> formatErrorMessage, Func<string, string> formatWarningMessage)
        {
            this.itemStatus = itemStatus;
            this.formatErrorMessage = formatErrorMessage;
            this.formatWarningMessage = formatWarningMessage;
        }

        public void Clear(string source)
        {
            itemStatus.Clear(source);
        }

        public void AddError(string message)
        {
            itemStatus.AddError(message);
        }

        public void AddWarning(string message)
        {
            itemStatus.AddWarning(message);
        }

        public void AddError(string source, string message)
        {
            itemStatus.AddError(source, formatErrorMessage(message));
        }

        public void AddWarning(string source, string message)
        {
            itemStatus.AddWarning(source, formatWarningMessage(message));
        }

        public void AddCollectError(string message)
        {
            itemStatus.AddCollectError(formatErrorMessage(message));
        }

        /// <summary>
        /// A collect failure uses the error formatter rather than a separate one, so with s =&gt;
        /// "[E] " + s both AddCollectError("x") and AddCollectFailed("x") forward "[E] x".
        /// </summary>
        public void AddCollectFailed(string message)
        {
            itemStatus.AddCollectFailed(formatErrorMessage(message));
        }

        public void AddCollectWarning(string message)
        {
            itemStatus.AddCollectWarning(formatWarningMessage(message));
        }

        public void AddCollectFinished()
        {
            itemStatus.AddCollectFinished();
        }

        public bool IsCollectFinished()
        {
            return itemStatus.IsCollectFinished();
        }

        public void ClearCollectErrors()
        {
            itemStatus.ClearCollectErrors();
        }

        public void ClearCollectWarnings()
        {
            itemStatus.ClearCollectWarnings();
        }
    }
}
