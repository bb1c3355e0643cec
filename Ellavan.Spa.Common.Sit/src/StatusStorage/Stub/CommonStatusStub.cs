/*
 * Implements ICommonStatus and IStatusClient as a no-op that keeps no state. Each recording call
 * only writes a debug message through a class-wide Common.Logging logger. Collections in those
 * messages are rendered by passing them to EnumerableExtensions.Append with a per-element
 * formatter. Lookup calls return a new stub object built from the requested key, so two calls with
 * the same key give separate instances.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Common.Logging;
using Ellavan.Spa.Common.Core.Configurations;

namespace Ellavan.Spa.Common.Sit.StatusStorage.Stub
{
	internal class CommonStatusStub : ICommonStatus, IStatusClient
	{
		public void AddError(string error)
		{
			CommonStatusStub.Log.Debug("Error: " + error + ". The stub functionality has no effect.");
		}

		public void AddWarning(string warning)
		{
			CommonStatusStub.Log.Debug("Warning: " + warning + ". The stub functionality has no effect.");
		}

		public void AddError(string error, string stackTrace)
		{
			CommonStatusStub.Log.Debug("Error: " + error + ". Stack Trace: " + stackTrace + ". The stub functionality has no effect.");
		}

		public void AddWarning(string warning, string stackTrace)
		{
			CommonStatusStub.Log.DebugFormat("Warning: " + warning + ". Stack Trace: " + stackTrace + ". The stub functionality has no effect.", Array.Empty<object>());
		}

		public void Clear(string containerId)
		{
			CommonStatusStub.Log.DebugFormat("Container: " + containerId + ". The stub functionality has no effect.", Array.Empty<object>());
		}

		public void AddZeroSessionImportSucceeded(Guid sessionID, IEnumerable<HostItemKey> items)
		{
			// Each item key is rendered with ToString. The sessionID argument does not appear in
			// the message.
			CommonStatusStub.Log.DebugFormat(string.Format("{0}: Containers: {1}. The stub functionality has no effect.", "[AddZeroSessionImportSucceeded]", EnumerableExtensions.Append(new StringBuilder(), items, (HostItemKey item) => item.ToString())), Array.Empty<object>());
		}

		public void AddHistoricalSessionImportSucceeded(Guid sessionID, IEnumerable<HostItemKey> containerIds, DateTime response)
		{
			// The placeholders are numbered out of argument order: {3} is the response, {1} the
			// session and {2} the containers. The text therefore reads response, then session,
			// then containers.
			CommonStatusStub.Log.DebugFormat(string.Format("{0}: Response {3} for Session {1} for containers {2}. The stub functionality has no effect.", "[AddHistoricalSessionImportSucceeded]", sessionID, EnumerableExtensions.Append(new StringBuilder(), containerIds, (HostItemKey item) => item.ToString()), response), Array.Empty<object>());
		}

		public void SetAvailableContainers(IDictionary<Guid, IEnumerable<HostItemKey>> sessionContainers)
		{
			// Each entry is written as "key - [value]". The value is passed to string.Format as
			// the IEnumerable itself, not as its elements.
			CommonStatusStub.Log.DebugFormat(string.Format("{0}: Containers: {1}. The stub functionality has no effect.", "[CommonStatusStub]", EnumerableExtensions.Append(new StringBuilder(), sessionContainers, (KeyValuePair<Guid, IEnumerable<HostItemKey>> kv) => string.Format("{0} - [{1}]", kv.Key, kv.Value))), Array.Empty<object>());
		}

		/// <summary>
		/// No lookup takes place. The returned ContainerStatusStub carries only the given id.
		/// </summary>
		public IContainerStatus GetContainerStatus(Guid containerId)
		{
			Guid value = containerId;
			return new ContainerStatusStub(value);
		}

		/// <summary>
		/// No lookup takes place. The returned ItemStatusStub carries only the given key.
		/// </summary>
		public IItemStatus GetItemStatus(HostItemKey itemId)
		{
			HostItemKey itemKey = itemId;
			return new ItemStatusStub(itemKey);
		}

		/// <summary>
		/// The logger is created once when the type initializes and is shared by every instance.
		/// </summary>
		private static readonly ILog Log = LogManager.GetCurrentClassLogger();
	}
}
