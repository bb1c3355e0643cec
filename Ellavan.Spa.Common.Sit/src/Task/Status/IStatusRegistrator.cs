/*
 * Declares status registration at three scopes: common, per container by Guid, and per item by
 * HostItemKey. Each scope takes succeeded, warning and failed entries. Success takes only a
 * message, while warnings and failures also carry the causing exception.
 */
namespace Ellavan.Spa.Common.Sit.Task.Status
{
    using System;
    using Ellavan.Spa.Common.Core.Configurations;

    internal interface IStatusRegistrator
    {
        void AddCommonSucceeded(string message);

        void AddCommonWarning(string message, Exception errorCause);

        void AddCommonFailed(string message, Exception errorCause);

        void AddContainerSucceeded(string message, Guid containerId);

        void AddContainerWarning(string message, Guid containerId, Exception errorCause);

        void AddContainerFailed(string message, Guid containerId, Exception errorCause);

        void AddItemSucceeded(string message, HostItemKey itemKey);

        void AddItemWarning(string message, HostItemKey itemKey, Exception errorCause);

        void AddItemFailed(string message, HostItemKey itemKey, Exception errorCause);
    }
}
