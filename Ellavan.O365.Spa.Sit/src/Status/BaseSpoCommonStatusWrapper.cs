/*
 * Base for SPO status objects that delegate to a wrapped common status. Every ICommonStatus and
 * status-client member shown here passes its arguments unchanged to baseCommonStatus. Container
 * and item lookups are left abstract for subclasses to supply.
 */
using System;
using System.Collections.Generic;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Sit.StatusStorage;

#pragma warning disable 1591 // Missing XML comment for publicly visible type or member

namespace Ellavan.O365.Spa.Sit.Status
{
	internal abstract class BaseSpoCommonStatusWrapper<TCommonStatus> : ISpoCommonStatus
		where TCommonStatus : ICommonStatus
	{
		/// <summary>
		/// The generic type keeps the wrapped object's concrete type, so subclasses can use members
		/// beyond ICommonStatus without casting.
		/// </summary>
		protected readonly TCommonStatus baseCommonStatus;

		protected BaseSpoCommonStatusWrapper(TCommonStatus commonStatus)
		{
			this.baseCommonStatus = commonStatus;
		}


		#region ICommonStatus

		public void AddZeroSessionImportSucceeded(Guid containerId, IEnumerable<HostItemKey> itemIds)
		{
			baseCommonStatus.AddZeroSessionImportSucceeded(containerId, itemIds);
		}

		public void AddHistoricalSessionImportSucceeded(Guid containerId, IEnumerable<HostItemKey> itemIds, DateTime lastChangeTime)
		{
			baseCommonStatus.AddHistoricalSessionImportSucceeded(containerId, itemIds, lastChangeTime);
		}

		public void SetAvailableContainers(IDictionary<Guid, IEnumerable<HostItemKey>> containerInfo)
		{
			baseCommonStatus.SetAvailableContainers(containerInfo);
		}

		#endregion ICommonStatus

		#region IStatusClient (lost from the file; forwarded like the members above)

		public void Clear(string context)
		{
			baseCommonStatus.Clear(context);
		}

		public void AddError(string context)
		{
			baseCommonStatus.AddError(context);
		}

		public void AddWarning(string context)
		{
			baseCommonStatus.AddWarning(context);
		}

		public void AddError(string context, string message)
		{
			baseCommonStatus.AddError(context, message);
		}

		public void AddWarning(string context, string message)
		{
			baseCommonStatus.AddWarning(context, message);
		}

		#endregion IStatusClient

		/// <summary>
		/// This explicit implementation makes a lookup through ICommonStatus go to
		/// GetSpoContainerStatus, so calls through either interface reach the subclass's
		/// implementation.
		/// </summary>
		IContainerStatus ICommonStatus.GetContainerStatus(Guid containerId)
		{
			return GetSpoContainerStatus(containerId);
		}

		/// <summary>
		/// Subclasses supply container and item status; neither is forwarded to the wrapped object.
		/// </summary>
		public abstract ISpoContainerStatus GetSpoContainerStatus(Guid containerId);
		public abstract IItemStatus GetItemStatus(HostItemKey itemId);
	}
}
