/*
 * Turns historical-session upload and removal failures into status entries. Container-level
 * failures create a registrator on each call, named from a resource format with the session time
 * in local time, then add the error and finish it. Item-level failures are grouped: one
 * registrator per item and session time is cached, so later failures for that pair add to the same
 * entry. These cached entries stay until the container's session upload succeeds or fails, at
 * which point they are dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Common.Sit.CreationPolicy;
using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.Manager.Properties;
using Ellavan.Common.Sit.OperationService.Keys;
using Ellavan.Common.Sit.Status;
using Ellavan.Common.Sit.UI.ExtensionsAndHelpers;
using Ellavan.Common.Sit.UI.StateInTimeCommand.Executor;

namespace Ellavan.Common.Sit.Manager.Log.Status;

internal class UIFacadeHistoricalSessionUploadRemoveLogStatus : IHistoricalSessionUploadRemoveLog
{
	/// <summary>
	/// Cache key that pairs an item with a session time; two keys match when their items are equal
	/// and their times compare equal through EqualsUpToSeconds.
	/// </summary>
	private sealed class Key
	{
		public Key(ItemKey itemKey, DateTime dateTime)
		{
			ItemKey = itemKey;
			DateTime = dateTime;
		}

		public ItemKey ItemKey { get; }

		public DateTime DateTime { get; }

		public override bool Equals(object? obj)
		{
			if (obj is Key key)
			{
				return Equals(key);
			}
			return false;
		}

		private bool Equals(Key other)
		{
			if (object.Equals(ItemKey, other.ItemKey))
			{
				return DateTime.EqualsUpToSeconds(other.DateTime);
			}
			return false;
		}

		public override int GetHashCode()
		{
			// Hashes whole seconds, so 10:00:05.2 and 10:00:05.9 give the same Ticks /
			// TicksPerSecond and land in one bucket, which keeps the hash consistent with the
			// seconds-level Equals; a null item key contributes 0.
			return ((ItemKey != null ? ((object)ItemKey).GetHashCode() : 0) * 397) ^ (DateTime.Ticks / TimeSpan.TicksPerSecond).GetHashCode();
		}
	}

	private readonly Func<ItemOperationKey, IStatusRegistrator> _createItemOperationRegistrator;

	private readonly Func<ContainerOperationKey, IStatusRegistrator> _createContainerOperationRegistrator;

	/// <summary>
	/// Not readonly because RemoveSubItems replaces it with a filtered copy.
	/// </summary>
	private Dictionary<Key, IStatusRegistrator> _itemStatusDictionary;

	public UIFacadeHistoricalSessionUploadRemoveLogStatus(Func<ContainerOperationKey, IStatusRegistrator> createContainerOperationRegistrator, Func<ItemOperationKey, IStatusRegistrator> createItemOperationRegistrator)
	{
		_createContainerOperationRegistrator = createContainerOperationRegistrator;
		_createItemOperationRegistrator = createItemOperationRegistrator;
		_itemStatusDictionary = new Dictionary<Key, IStatusRegistrator>();
	}

	public void RemovingHistoricalSessionStarted(ContainerKey containerKey, DateTime date)
	{
	}

	public void RemovingHistoricalSessionSucceded(ContainerKey containerKey, DateTime date)
	{
	}

	public bool RemoveHistoricalSessionFailed(ContainerKey containerKey, DateTime date, Exception exception)
	{
		IStatusRegistrator statusRegistrator = _createContainerOperationRegistrator(new ContainerOperationKey(string.Format(Resources.RemoveHistoricalSessionDisplayNameFormat, date.ToLocalTime()), containerKey));
		bool result = statusRegistrator.AddError(exception);
		statusRegistrator.NotifyOperationFinished();
		return result;
	}

	public void UploadingHistoricalSessionStarted(ContainerKey containerKey, DateTime date)
	{
	}

	public void UploadingHistoricalSessionSucceded(ContainerKey containerKey, DateTime date)
	{
		RemoveSubItems(containerKey, date);
	}

	public bool UploadingHistoricalSessionFailed(ContainerKey containerKey, DateTime date, Exception exception)
	{
		IStatusRegistrator statusRegistrator = _createContainerOperationRegistrator(new ContainerOperationKey(string.Format(Resources.UploadHistoricalSessionDisplayNameFormat, date.ToLocalTime()), containerKey));
		bool result = statusRegistrator.AddError(exception);
		statusRegistrator.NotifyOperationFinished();
		// Cached item registrators for this session are dropped on failure as well as on success.
		RemoveSubItems(containerKey, date);
		return result;
	}

	public bool UploadingItemHistoricalSessionFailed(ItemKey itemKey, DateTime date, StatusLevel level, Exception exception)
	{
		Key key = new Key(itemKey, date);
		IStatusRegistrator statusRegistrator;
		// Reuses the registrator for this item and session, or creates and caches one named from
		// the item name and the local session time.
		if (_itemStatusDictionary.ContainsKey(key))
		{
			statusRegistrator = _itemStatusDictionary[key];
		}
		else
		{
			ItemOperationKey key2 = new ItemOperationKey(string.Format(Resources.UploadItemHistoricalSessionDisplayNameFormat, itemKey.Name, date.ToLocalTime()), itemKey);
			statusRegistrator = _createItemOperationRegistrator(key2);
			_itemStatusDictionary.Add(key, statusRegistrator);
		}
		bool result = false;
		// None and Information record nothing and return false; values outside the enum throw.
		switch (level)
		{
		case StatusLevel.None:
		case StatusLevel.Information:
			break;
		case StatusLevel.Warning:
			result = statusRegistrator.AddWarning(exception);
			break;
		case StatusLevel.Error:
			result = statusRegistrator.AddError(exception);
			break;
		default:
			throw new ArgumentOutOfRangeException("level", level, null);
		}
		return result;
	}

	private void RemoveSubItems(ContainerKey containerKey, DateTime date)
	{
		// Keeps only entries whose item lies outside this container or whose time differs from
		// date beyond the second, building a new dictionary.
		_itemStatusDictionary = (from pair in _itemStatusDictionary
			where !(pair.Key.ItemKey.Container.Equals(containerKey) && pair.Key.DateTime.EqualsUpToSeconds(date))
			select pair).ToDictionary(pair => pair.Key, pair => pair.Value);
	}
}
