/*
 * Reduces stored status entries to a single StatusLevel at three scopes: the whole common status,
 * one named container, or each item inside a container. It also maps between StatusLevel and
 * LogEventLevel. Each scope flattens its Statuses lists through GetStatusesLevel into
 * AggregateStatuses, which returns the most severe level present. A null status or an unknown
 * container name yields None, or an empty map, rather than an error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Sit.StatusStorage.Entity;

namespace Ellavan.Spa.Common.Sit.StatusStorage
{
	internal static class StatusStorageHelper
	{
		public static StatusLevel GetCommonLevel(this CommonStatus x)
		{
			CommonStatus commonStatus = x;
			if (commonStatus == null)
			{
				return StatusLevel.None;
			}
			return StatusStorageHelper.GetStatusesLevel(x);
		}

		public static StatusLevel GetContainerLevel(this CommonStatus x, string containerName)
		{
			// The container is found by an ordinal string comparison on its key, and only the
			// first match is used.
			ContainerStatus containerStatus = ((x != null) ? x.ContainerStatuses.FirstOrDefault((Data.SerializableKeyValuePair<string, ContainerStatus> keyValue) => keyValue.Key.Equals(containerName))?.Value : null);
			if (containerStatus == null)
			{
				return StatusLevel.None;
			}
			return StatusStorageHelper.GetStatusesLevel(containerStatus);
		}

		/// <summary>
		/// Returns each item key of container y paired with that item's aggregated level.
		/// ToDictionary throws ArgumentException if two entries share an item key.
		/// </summary>
		public static Dictionary<HostItemKey, StatusLevel> GetItemLevelMap(CommonStatus x, string y)
		{
			ContainerStatus containerStatus = ((x != null) ? x.ContainerStatuses.FirstOrDefault((Data.SerializableKeyValuePair<string, ContainerStatus> keyValue) => keyValue.Key.Equals(y))?.Value : null);
			if (containerStatus == null)
			{
				return new Dictionary<HostItemKey, StatusLevel>();
			}
			return containerStatus.ItemStatuses.ToDictionary((Data.SerializableKeyValuePair<HostItemKey, ItemStatus> keyValue) => keyValue.Key, (Data.SerializableKeyValuePair<HostItemKey, ItemStatus> keyValue) => StatusStorageHelper.GetStatusesLevel(keyValue.Value));
		}

		/// <summary>
		/// Collects the levels from every StatusState list under every key of Statuses into one
		/// sequence. If Statuses has no entries, the result is None.
		/// </summary>
		private static StatusLevel GetStatusesLevel(Ellavan.Spa.Common.Sit.StatusStorage.Entity.ContextStatuses x)
		{
			return StatusStorageHelper.AggregateStatuses(x.Statuses.Values.SelectMany((List<StatusState> statuses) => statuses.Select((StatusState s) => s.Level)));
		}

		public static StatusLevel AggregateStatuses(params StatusLevel[] x)
		{
			return StatusStorageHelper.AggregateStatuses((IEnumerable<StatusLevel>)x);
		}

		/// <summary>
		/// Severity order is Fatal, then Failed, then Warning, then Succeeded, then None. For
		/// example, {Succeeded, Warning, Succeeded} yields Warning. An empty sequence yields None.
		/// The sequence may be enumerated up to four times, so a lazy source is re-evaluated on
		/// each check.
		/// </summary>
		public static StatusLevel AggregateStatuses(this IEnumerable<StatusLevel> x)
		{
			if (x == null)
			{
				throw new ArgumentException("arg1");
			}
			if (x.Contains(StatusLevel.Fatal))
			{
				return StatusLevel.Fatal;
			}
			if (x.Contains(StatusLevel.Failed))
			{
				return StatusLevel.Failed;
			}
			if (x.Contains(StatusLevel.Warning))
			{
				return StatusLevel.Warning;
			}
			if (x.Contains(StatusLevel.Succeeded))
			{
				return StatusLevel.Succeeded;
			}
			return StatusLevel.None;
		}

		/// <summary>
		/// Maps each defined StatusLevel to exactly one LogEventLevel. Any other value throws.
		/// </summary>
		public static LogEventLevel Convert(StatusLevel x)
		{
			LogEventLevel result;
			switch (x)
			{
			case StatusLevel.None:
				result = LogEventLevel.Navigation;
				break;
			case StatusLevel.Succeeded:
				result = LogEventLevel.Info;
				break;
			case StatusLevel.Warning:
				result = LogEventLevel.Warning;
				break;
			case StatusLevel.Failed:
				result = LogEventLevel.Error;
				break;
			case StatusLevel.Fatal:
				result = LogEventLevel.Critical;
				break;
			default:
				throw new ArgumentException(string.Format("The {0} severity is not expected.", x), "x1");
			}
			return result;
		}

		/// <summary>
		/// This is not the exact inverse of the other Convert. Debug, Verbose and Navigation all
		/// become None. Critical becomes Failed, so Fatal converted to Critical comes back as
		/// Failed. Unlisted levels throw.
		/// </summary>
		public static StatusLevel Convert(LogEventLevel x)
		{
			LogEventLevel x2 = x;
			StatusLevel result;
			switch (x2)
			{
			case LogEventLevel.Debug:
			case LogEventLevel.Verbose:
			case LogEventLevel.Navigation:
				result = StatusLevel.None;
				break;
			case LogEventLevel.Info:
				result = StatusLevel.Succeeded;
				break;
			case LogEventLevel.Warning:
				result = StatusLevel.Warning;
				break;
			default:
				if (x2 != LogEventLevel.Error && x2 != LogEventLevel.Critical)
				{
					throw new ArgumentException(string.Format("The {0} severity is not expected.", x), "x1");
				}
				result = StatusLevel.Failed;
				break;
			}
			return result;
		}
	}
}
