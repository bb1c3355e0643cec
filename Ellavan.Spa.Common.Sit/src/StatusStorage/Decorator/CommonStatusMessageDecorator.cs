/*
 * Rewrites status messages on their way to a wrapped ICommonStatus. The two-argument AddError and
 * AddWarning pass the message through the error or warning formatter, while the single-argument
 * overloads, Clear, SetAvailableContainers and the import-success calls forward unchanged.
 * GetContainerStatus and GetItemStatus wrap the child they return in matching message decorators
 * built with the same two formatters, so messages added to a container or item are formatted the
 * same way as those added here. No locking happens in this class.
 */
using Ellavan.Spa.Common.Core.Configurations;
using System;
using System.Collections.Generic;

namespace Ellavan.Spa.Common.Sit.StatusStorage.Decorator
{
    internal class CommonStatusMessageDecorator : ICommonStatus, IStatusClient
    {
        private ICommonStatus commonStatus;

        private Func<string, string> formatErrorMessage;

        private Func<string, string> formatWarningMessage;

        /// <summary>
        /// No argument is checked. A null formatter only shows up as a NullReferenceException when
        /// a sourced error or warning is added.
        /// </summary>
        public CommonStatusMessageDecorator(ICommonStatus commonStatus, Func<string, string> formatErrorMessage, Func<string, string> formatWarningMessage)
        {
            this.commonStatus = commonStatus;
            this.formatErrorMessage = formatErrorMessage;
            this.formatWarningMessage = formatWarningMessage;
        }

        public void Clear(string source)
        {
            commonStatus.Clear(source);
        }

        public void AddError(string message)
        {
            commonStatus.AddError(message);
        }

        public void AddWarning(string message)
        {
            commonStatus.AddWarning(message);
        }

        /// <summary>
        /// Only the message is formatted, not the source. For example, with formatErrorMessage = s
        /// =&gt; "[E] " + s, AddError("scan", "boom") forwards ("scan", "[E] boom"), whereas
        /// AddError("boom") forwards "boom" untouched.
        /// </summary>
        public void AddError(string source, string message)
        {
            commonStatus.AddError(source, formatErrorMessage(message));
        }

        public void AddWarning(string source, string message)
        {
            commonStatus.AddWarning(source, formatWarningMessage(message));
        }

        public void SetAvailableContainers(IDictionary<Guid, IEnumerable<HostItemKey>> containers)
        {
            commonStatus.SetAvailableContainers(containers);
        }

        /// <summary>
        /// A new wrapper is created on each call, so two lookups of the same id give distinct
        /// decorator objects over whatever the inner status returns.
        /// </summary>
        public IContainerStatus GetContainerStatus(Guid containerId)
        {
            return new ContainerStatusMessageDecorator(commonStatus.GetContainerStatus(containerId), formatErrorMessage, formatWarningMessage);
        }

        public IItemStatus GetItemStatus(HostItemKey itemKey)
        {
            return new ItemStatusMessageDecorator(commonStatus.GetItemStatus(itemKey), formatErrorMessage, formatWarningMessage);
        }

        public void AddZeroSessionImportSucceeded(Guid containerId, IEnumerable<HostItemKey> items)
        {
            commonStatus.AddZeroSessionImportSucceeded(containerId, items);
        }

        public void AddHistoricalSessionImportSucceeded(Guid containerId, IEnumerable<HostItemKey> items, DateTime sessionTime)
        {
            commonStatus.AddHistoricalSessionImportSucceeded(containerId, items, sessionTime);
        }
    }
}
