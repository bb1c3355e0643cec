/*
 * Implements IStatusRegistrator by forwarding every call to the ICommonStatus given at
 * construction. A success call clears the entry under the key in the first argument. Warnings and
 * failures record only the exception's Message, so the exception must not be null. Common calls
 * act on the shared status, container calls on the status returned for a Guid, and item calls on
 * the status returned for a HostItemKey.
 */
using System;

using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Sit.StatusStorage;

namespace Ellavan.Spa.Common.Sit.Task.Status
{
    internal class CommonStatusAdapter : IStatusRegistrator
    {
        private readonly ICommonStatus commonStatus;

        public CommonStatusAdapter(ICommonStatus x)
        {
            commonStatus = Throw.IfNullElseReturn(x, nameof(x));
        }

        public void AddCommonSucceeded(string x) => commonStatus.Clear(x);

        public void AddCommonWarning(string x, Exception y) => commonStatus.AddWarning(x, y.Message);

        public void AddCommonFailed(string x, Exception y) => commonStatus.AddError(x, y.Message);

        public void AddContainerSucceeded(string x, Guid y) => commonStatus.GetContainerStatus(y).Clear(x);

        public void AddContainerWarning(string x, Guid y, Exception z) => commonStatus.GetContainerStatus(y).AddWarning(x, z.Message);

        public void AddContainerFailed(string x, Guid y, Exception z) => commonStatus.GetContainerStatus(y).AddError(x, z.Message);

        public void AddItemSucceeded(string x, HostItemKey y) => commonStatus.GetItemStatus(y).Clear(x);

        public void AddItemWarning(string x, HostItemKey y, Exception z) => commonStatus.GetItemStatus(y).AddWarning(x, z.Message);

        public void AddItemFailed(string x, HostItemKey y, Exception z) => commonStatus.GetItemStatus(y).AddError(x, z.Message);
    }
}
