/*
 * Lists the snapshot dates of one scope item that fall within a time range, in sorted batches of
 * BatchSize. The handler reads the command parameters into a TimeRangeCommand and collects the
 * matching dates, then sorts them and adds the first batch to the root node. It sets a flag saying
 * whether more dates remain. When more remain, it stores a serialized cookie holding the last date
 * sent, and the caller passes that cookie back to get the next batch.
 */
using Ellavan;
using Ellavan.AuditCore;
using Ellavan.AuditCore.Common;
using Ellavan.AuditCore.ConfigServer.Options;
using Ellavan.AuditCore.Enums;
using Ellavan.AuditCore.Extensions;
using Ellavan.AuditCore.Node;
using Ellavan.AuditCore.Node.Attributes;
using Ellavan.AuditCore.Services;
using Ellavan.AuditCore.Services.State.Azure;
using Ellavan.AuditCoreHelpers;
using Ellavan.Common.Messaging;
using Ellavan.Common.Services.ExtensionMethods;
using Ellavan.CoreTransport.Services;
using Ellavan.O365.AzureAd;
using Ellavan.O365.AzureAd.Snapshot;
using Ellavan.O365.AzureStateInTimeDataProvider;
using Ellavan.O365.AzureStateInTimeDataProvider.CoreTransport;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security;
using System.Threading;

/// <summary>
/// Allows to enumerate snapshot sessions (aka ACNodes)
/// </summary>
internal sealed class SecondCommandHandler : CommandHandler
{
	/// <summary>
	/// Failures are traced and then rethrown with `throw;`, so the caller still sees the original
	/// exception and stack.
	/// </summary>
	protected override DataResponse CreateResponseCore(Command command, CancellationToken token)
	{
		try
		{
			var reader = new TimeRangeParametersReader();
			Trace.TraceInformation(AttributeNames.Lookup2(470877775));
			return ProcessCommand(reader.Read(command) as TimeRangeCommand);
		}
		catch (Exception ex)
		{
			Trace.TraceError(string.Format(AttributeNames.Lookup2(470877816), 0), new object[]
			{
				ex
			});
			throw;
		}
	}

	private DataResponse ProcessCommand(TimeRangeCommand listCommand)
	{
		var rootNode = NodeHelper.CreateRootNode();

		// A cookie from an earlier call overrides the plan and scope item given in the command, so
		// every batch after the first stays on the same item.
		SessionsCookie sessionsCookie = null;
		var monitoringPlan = listCommand.MonitoringPlan;
		var itemId = listCommand.ScopeItem;
		if (listCommand.Cookie != null)
		{
			sessionsCookie = SerializeHelper.Deserialize<SessionsCookie>(listCommand.Cookie);
			monitoringPlan = sessionsCookie.MonitoringPlanId;
			itemId = sessionsCookie.ScopeItemId;
		}

		var snapshotsInfos = SnapshotLoader.GetInformationManager(itemId);
		var snapshots = new List<DateTime>();
		foreach (var info in snapshotsInfos.Snapshots)
		{
			if (sessionsCookie != null)
			{
				// With a cookie only the upper bound of the time range is checked; the strict
				// comparison keeps the last date already sent out of the next batch.
				if (sessionsCookie.LastAccessed < info.TimeOfSnapshot && listCommand.GetUpperBound() >= info.TimeOfSnapshot)
				{
					snapshots.Add(info.TimeOfSnapshot);
				}
			}
			else
			{
				if (
					listCommand.GetLowerBound() <= info.TimeOfSnapshot && listCommand.GetUpperBound() >= info.TimeOfSnapshot
				)
				{
					snapshots.Add(info.TimeOfSnapshot);
				}
			}
		}

		if (ListValidator.HasItems(snapshots))
		{
			snapshots.Sort();
			NodeHelper.AddSnapshotDates(rootNode, monitoringPlan, itemId, snapshots.Take(listCommand.BatchSize));
		}

		// Example with five sorted dates d1 to d5 and BatchSize 2: the first call sends d1 and d2,
		// with hasMore true and LastAccessed set to d2. The next call keeps d3 to d5, sends d3 and
		// d4, and sets LastAccessed to d4. The third call finds only d5; since 1 is not more than
		// 2, it returns no cookie.
		var hasMore = snapshots.Count > listCommand.BatchSize;
		NodeHelper.SetBoolAttribute(rootNode, hasMore);
		if (hasMore)
		{
			if (sessionsCookie == null)
			{
				sessionsCookie = new SessionsCookie
				{
					MonitoringPlanId = monitoringPlan,
					ScopeItemId = itemId
				};
			}

			// After the sort, index BatchSize - 1 is the last date in the batch just sent.
			sessionsCookie.LastAccessed = snapshots[listCommand.BatchSize - 1];
			NodeHelper.SetBinaryAttribute(rootNode, SerializeHelper.Serialize<SessionsCookie>(sessionsCookie));
		}

		var returnResult = new DataResponse(rootNode, hasMore);
		return returnResult;
	}
}
