/*
 * Writes one snapshot to the database inside a single bulk operation, in a fixed order: licenses,
 * users, directory roles, groups, then group membership. End runs even when a step throws. Group
 * objects also pass through a GroupMembershipProcessor, and the root groups it gathers drive the
 * membership step. Each root is expanded into a tree whose nodes and member links are uploaded.
 * Objects are streamed through a ProducerConsumer and committed in batches of BatchSize.
 */
using Ellavan.AuditCore.Extensions;
using Ellavan.Common.DatabaseServices.StateInTime;
using Ellavan.Common.Services.Threading;
using Ellavan.Common.StateInTimeUpload;
using Ellavan.O365.AzureAd.Snapshot;
using System;
using System.Collections.Generic;
using System.Diagnostics;




using System.Threading;

namespace Ellavan.O365.AzureAd.StateInTime
{
	internal class AzureSnapshotUploader
	{
		private readonly DatabaseOperator databaseOperator;

		private ThreadPriority threadPriority = ThreadPriority.Normal;

		/// <summary>
		/// Batch size for commits; defaults to 500 objects.
		/// </summary>
		private int batchSize = 500;

		public int BatchSize
		{
			get
			{
				return this.batchSize;
			}
			set
			{
				this.batchSize = value;
			}
		}

		public ThreadPriority ThreadPriority
		{
			get
			{
				return this.threadPriority;
			}
			set
			{
				this.threadPriority = value;
			}
		}

		public AzureSnapshotUploader(DatabaseOperator databaseOperator)
		{
			this.databaseOperator = databaseOperator;
		}

		private void UploadGroupMembership(IEnumerable<Guid> rootGroups, AzureDatabaseSession session, AzureSnapshot snapshot)
		{
			NestedSetsGroupTreeCreator nestedSetsGroupTreeCreator = new NestedSetsGroupTreeCreator(1);
			EffectiveMembershipProvider effectiveMembershipProvider = new EffectiveMembershipProvider(snapshot);
			List<NestedSetNode<NsGroup>> nestedSetNodes = new List<NestedSetNode<NsGroup>>();
			List<MemberOf> memberOfs = new List<MemberOf>();
			long num = (long)0;
			NestedSetsGroupVisitor nestedSetsGroupVisitor = new NestedSetsGroupVisitor();
			HashSet<MemberOf> uniqueMemberOfs = new HashSet<MemberOf>();
			foreach (Guid guid in rootGroups)
			{
				BasicGroup membership = effectiveMembershipProvider.GetMembership(guid);
				// Roots with neither child groups nor members are skipped and do not use up a tree
				// number.
				if (!membership.ChildGroups.IsNullOrEmpty<BasicGroup>() || !membership.ChildMembers.IsNullOrEmpty<BasicMember>())
				{
					// Incremented before the tree is visited, so the first expanded root's nodes
					// get Id 1, the next 2, and so on.
					num++;
					NsGroup item = nestedSetsGroupTreeCreator.CreateTree(membership);
					nestedSetsGroupVisitor.Visit(item, (NsGroup parent, NsGroup child) => {
						nestedSetNodes.Add(new NestedSetNode<NsGroup>()
						{
							Id = num,
							Item = child
						});
					}, (NsGroup group, BasicMember member) => {
						MemberOf memberOf = new MemberOf()
						{
							Group = group,
							Member = member
						};
						// Member links are collected across all roots, and a pair the set treats
						// as equal is added only once.
						if (uniqueMemberOfs.Add(memberOf))
						{
							memberOfs.Add(memberOf);
						}
					});
				}
			}
			// Tree nodes are uploaded before member links.
			this.ProcessObjects(nestedSetNodes.GetEnumerator(), session, null);
			this.ProcessObjects(memberOfs.GetEnumerator(), session, null);
		}

		private void ProcessObjects(IEnumerator<object> objects, AzureDatabaseSession session, IAzureAdObjectProcessor processor)
		{
			int num = 0;
			ProducerConsumer<object> producerConsumer = new ProducerConsumer<object>(objects, (object obj) => {
				// Whichever thread runs this callback is switched to the configured priority
				// before doing any work.
				if (Thread.CurrentThread.Priority != this.ThreadPriority)
				{
					Thread.CurrentThread.Priority = this.ThreadPriority;
				}
				// Null objects are skipped and not counted toward a batch.
				if (obj == null)
				{
					return;
				}
				session.Append(obj);
				processor?.Process(obj as AzureAdObject);
				// The check runs before the count is raised. With BatchSize 500, the first commit
				// comes after the 501st object is appended, and later ones come every 500 objects.
				if (num > 0 && num % this.BatchSize == 0)
				{
					Trace.TraceInformation("Committing, number of objects {0}", new object[] { num });
					session.Commit();
					num = 0;
				}
				int num1 = num;
				num = num1 + 1;
			});
			producerConsumer.Run();
			// Objects left after the last full batch are committed once the producer-consumer run
			// has finished.
			if (num > 0)
			{
				Trace.TraceInformation("Committing, number of objects {0}", new object[] { num });
				session.Commit();
			}
		}

		public void Upload(StateInTimeMetadata metadata, AzureSnapshot snapshot)
		{
			AzureDatabaseSession azureDatabaseSession = new AzureDatabaseSession(new AzureDatabase(this.databaseOperator, metadata));
			GroupMembershipProcessor groupMembershipProcessor = new GroupMembershipProcessor();
			azureDatabaseSession.Begin();
			try
			{
				this.ProcessObjects(snapshot.Licenses.GetEnumerator(), azureDatabaseSession, null);
				this.ProcessObjects(snapshot.Users.GetEnumerator(), azureDatabaseSession, null);
				this.ProcessObjects(snapshot.DirectoryRoles.GetEnumerator(), azureDatabaseSession, null);
				this.ProcessObjects(snapshot.Groups.GetEnumerator(), azureDatabaseSession, groupMembershipProcessor);
				// The root groups are gathered by the processor during the groups pass, so this
				// step must come after it.
				this.UploadGroupMembership(groupMembershipProcessor.GetRootGroups(), azureDatabaseSession, snapshot);
			}
			finally
			{
				azureDatabaseSession.End();
			}
		}
	}
}
