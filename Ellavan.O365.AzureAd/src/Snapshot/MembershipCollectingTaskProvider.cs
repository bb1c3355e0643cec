/*
 * Turns the Azure AD groups of a stored snapshot into membership records, either straight from the
 * snapshot or through Graph batch requests. The constructor opens the snapshot and its group map,
 * and opens the user map too only when snapshot membership is enabled.
 * ProvideMembershipCollectingBatches walks the groups that EmptyGroupFilter lets through, each
 * ObjectId once, and keeps those whose type is being collected. It packs the resulting Graph tasks
 * into batches, while small groups resolved from the snapshot are written at once and add no task.
 * Each task's callback parses its response and appends the record to the shared writer, which
 * snapshot-resolved groups also use.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Ellavan.Auditing.ExtensionMethods;
using Ellavan.Auditing.Services;
using Ellavan.Auditing.Workflow;
using Ellavan.Common;
using Ellavan.Common.AzureApi.JSON;
using Ellavan.Common.MicrosoftGraph;
using Ellavan.Common.Services;
using Ellavan.Common.Services.IO;
using Ellavan.Common.Workflow;
using Ellavan.AuditCore.ConfigServer;
using Ellavan.AuditCore.Node;
using Ellavan.Common.Services.ActiveDirectory;
using Ellavan.O365.CloudServices;

namespace Ellavan.O365.AzureAd.Snapshot
{
	public class MembershipCollectingTaskProvider : IDisposable
	{
		private readonly AzureAdMembershipCollectorSettings settings;
		private readonly ITransactionalWriter<GroupMembership> writer;
		/// <summary>
		/// Group types to collect; groups of any other type are skipped before they count toward a
		/// batch.
		/// </summary>
		private readonly HashSet<GroupType> collectingGroup;
		private readonly AzureSnapshotInfo snapshotInfo;
		private readonly IFileDataMap<Guid, Group> groupMap;
		/// <summary>
		/// Set only when UseSnapshotMembershipInfo is on and null otherwise, which holds because
		/// GetMemberObjectType is reached only on that path.
		/// </summary>
		private readonly IFileDataMap<Guid, User> userMap;
		private readonly JsonObjectTextConveter<GroupMembership> jsonConveter = new JsonObjectTextConveter<GroupMembership>();

		public MembershipCollectingTaskProvider(AzureAdMembershipCollectorSettings settings,
			ITransactionalWriter<GroupMembership> writer, IEnumerable<GroupType> collectingGroups)
		{
			this.settings = settings;
			this.writer = writer;
			this.collectingGroup = new HashSet<GroupType>(collectingGroups);
			// The snapshot is opened after settings is assigned because CreateSnapshot reads it,
			// and both maps are built from it.
			snapshotInfo = CreateSnapshot();
			groupMap = SnapshotObjectIdMapProvider.GetMap(snapshotInfo, GroupConverter.Convert);
			if (this.settings.MembershipSettings.UseSnapshotMembershipInfo)
			{
				userMap = SnapshotObjectIdMapProvider.GetMap(snapshotInfo, UserConverter.Convert);
			}
		}

		private AzureSnapshotInfo CreateSnapshot()
		{
			// The file path comes from the snapshot directory and the collector's snapshot time,
			// and the same time is recorded on the snapshot information.
			var snapshotFilePath = new SnapshotRepositoryManager(settings.SnapshotDirectory).CreateFilePath(settings.SnapshotCollectorResult.SnapshotTime);
			var snapshotInfo = AzureSnapshotInfoFactory.CreateDecompressedSnapshot(new SnapshotInformation
			{
				Name = snapshotFilePath,
				TimeOfSnapshot = settings.SnapshotCollectorResult.SnapshotTime
			}, settings.AzureAdSettings.CommonSettings.AuditArchive.ShortTermArchivePath,
				settings.AzureAdSettings.ScopeSettings.Id, false, false);
			return snapshotInfo;
		}

		public IEnumerable<MembershipCollectingBatch> ProvideMembershipCollectingBatches()
		{
			var groupEnumerator = GetGroup().GetEnumerator();
			List<MembershipCollectingTask> batchTasks = new List<MembershipCollectingTask>();
			int count = 0;
			Group group = null;
			while (groupEnumerator.MoveNext())
			{
				group = groupEnumerator.Current;
				var groupType = GroupTypeProvider.GetGroupType(group);
				if (!collectingGroup.Contains(groupType))
				{
					continue;
				}
			
				// count tracks collected groups, not tasks, so groups resolved from the snapshot
				// still fill the window; with GroupWorkBatch 3 and groups A (Graph task), B
				// (resolved locally) and C (Graph task), one batch of two tasks is yielded after
				// C, keyed by C's ObjectId.
				count++;

				var task = CreateTask(group, groupType);
				if (task != null)
				{
					batchTasks.Add(task);
				}

				if (count >= settings.MembershipSettings.GroupWorkBatch)
				{
					yield return MembershipCollectingBatch.Create(batchTasks, group.ObjectId);
					batchTasks.Clear();
					count = 0;
				}
			
			}
			// Leftover tasks form a final, smaller batch, keyed by the last group read from the
			// enumerator.
			if (batchTasks.Count > 0)
			{
				yield return MembershipCollectingBatch.Create(batchTasks, group.ObjectId);
			}
		}

		private MembershipCollectingTask CreateTask(Group group, GroupType groupType)
		{
			Guid memberObjectId = default(Guid);
			var membership = GroupMembershipCreator.CreateGroupMembership(group, groupType);
			// Without snapshot membership, every collected group is fetched from Graph.
			if (!this.settings.MembershipSettings.UseSnapshotMembershipInfo)
			{
				return CreateTask(membership);
			}

			// Groups of 20 or more members go to Graph; smaller ones are filled from the
			// snapshot's member IDs, written here, and null is returned so no task is added.
			if (group.Members.Count >= 20)
			{
				//Collecting Membership for Big Group
				return CreateTask(membership);
			}

			foreach (var member in group.Members)
			{
				memberObjectId = member;
				var groupMember = new GroupMember
				{
					ObjectId = memberObjectId,
					MemberType = GetMemberObjectType(memberObjectId)
				};

				membership.Members.Add(groupMember);
			}

			AppendWriter(membership);

			return null;
		}

		private ObjectType GetMemberObjectType(Guid memberObjectId)
		{
			// Users are checked before groups, so an ID found in both maps is reported as a user,
			// and an ID in neither becomes Unknown.
			if (userMap.ItemsCount(memberObjectId) > 0)
			{
				return ObjectType.User;
			}

			if (groupMap.ItemsCount(memberObjectId) > 0)
			{
				return ObjectType.Group;
			}
			return ObjectType.Unknown;
		}

		private MembershipCollectingTask CreateTask(GroupMembership membership)
		{
			var batchRequest = new BatchRequest(membership.ObjectId,
				$"{GraphRequestParts.GroupMembershipUriWithId.Format(membership.ObjectId)}", true);
			// The callback captures this membership record, so the response fills the same object
			// created for the group.
			return new MembershipCollectingTask(batchRequest, e => ProcessResponse(membership, e));
		}

		private void ProcessResponse(GroupMembership membership, BatchResponse response)
		{
			// On an error response, or a body with no values, nothing is written for this group.
			if (HandleError(response))
			{
				return;
			}

			if (response.Body.Values == null)
			{
				Trace.TraceInformation($"MembershipCollectingTaskProvider did not process response for request: {response.Request.RequestId}");
				return;
			}

			GroupMember groupMember = null;
			foreach (var val in response.Body.Values)
			{
				// Values the parser cannot turn into a member come back null and are skipped.
				var member = JsonMembershipParser.Create(val.GetNodeValue());
				groupMember = member;
				if (member == null)
				{
					continue;
				}

				membership.Members.Add(groupMember);
			}

			AppendWriter(membership);
		}

		private void AppendWriter(GroupMembership membership)
		{
			// The record is serialized only at verbose trace level, so normal runs avoid that
			// cost.
			if (TraceHelper.TraceLevel >= RichTraceLevel.Verbose)
			{
				var membershipStr = jsonConveter.ConvertToString(membership);
				Trace.TraceInformation("MembershipCollectingTaskProvider appended Membership: " + membershipStr);
			}

			writer.Append(membership);
		}

		private bool HandleError(BatchResponse response)
		{
			if (response.Body.Error)
			{
				Trace.TraceInformation(string.Format("MembershipCollectingTaskProvider received an error for request: {0}", response.Request.RequestId) +
					" Error code: " + response.Body.ErrorCode + " Error message: " + response.Body.ErrorMessage + " Request: " + response.Request.Request);
				return true;
			}

			return false;
		}

		private IEnumerable<Group> GetGroup()
		{
			var idSet = new HashSet<Guid>();
			var filter = new EmptyGroupFilter();
			foreach (var group in groupMap)
			{
				// A filtered group is skipped before its ID reaches idSet; otherwise Add returning
				// false marks a repeated ObjectId, so each ID is yielded once.
				if (filter.Filter(group) ||
					!idSet.Add(group.ObjectId))
				{
					continue;
				}

				yield return group;
			}
		}

		/// <summary>
		/// userMap is null when snapshot membership is off, which the null-conditional call
		/// tolerates.
		/// </summary>
		public void Dispose()
		{
			((IDisposable)groupMap)?.Dispose();
			((IDisposable)userMap)?.Dispose();
		}
	}
}
