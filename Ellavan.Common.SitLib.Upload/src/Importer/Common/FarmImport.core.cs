/*
 * Imports one item's snapshot as a shared scope followed by a sequence of site collections, with
 * an ImportStateSwitcher driving each stage through a BulkDataManager that both sides share.
 * Import calls the switcher's Init first, then imports shared-scope objects and membership, and
 * then imports site collections in batches. After each site collection the switcher decides
 * whether the current batch must be closed, and closing it imports its membership. At the end, any
 * remaining batch is closed, the data is flushed and the switcher's End is called. MembershipBag
 * keeps direct memberships and resolves transitive ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Ellavan.Common.SitLib.Utils;
using Ellavan.Common.SitLib.Upload.DataBase;
using Ellavan.Common.SitLib.Upload.DataBase.SRSConfigurationReporting;
using Ellavan.Common.SitLib.Upload.Snapshot;

namespace Ellavan.Common.SitLib.Upload.Importer.Common
{
	public abstract class CommonImporter
	{
		protected readonly ITraceLogger trace;

		protected readonly ICancellationToken cancellationToken;

		/// <summary>
		/// The same BulkDataManager is passed to every switcher hook, so the object counts and
		/// cleanup it records are shared between the importer and the switcher.
		/// </summary>
		protected BulkDataManager bdm;

		protected string mpItemName;

		protected ImportStateSwitcher switcher;

		protected interface ISegmentInfo
		{
			string SegmentIdString { get; }
			/// <summary>
			/// The value is used as the key for cleanup, for the imported-batch list and for the
			/// count handed to the switcher; SegmentIdString is used only when reporting an error
			/// to the switcher.
			/// </summary>
			string ConfObjectComputerName { get; }
		}

		protected abstract  void ImportSharedScopeObjects();
		protected abstract void ImportSharedScopeMembership();
		protected abstract void ImportSiteCollectionObjects(ISegmentInfo sci);
		protected abstract void ImportSiteCollectionScopeMembership();
		protected abstract ICollection<ISegmentInfo> GetSiteCollections();
		protected abstract void OnScImportError(ISegmentInfo isci, Exception ex);
		protected abstract Exception CreateSiteCollectionImportException(ISegmentInfo isci, Exception ex);

		public CommonImporter(string mpItemName, BulkDataManager bdm, ImportStateSwitcher switcher, ICancellationToken ct, ITraceLogger trace)
		{
			this.mpItemName = mpItemName;
			this.bdm = bdm;
			this.switcher = switcher;
			this.cancellationToken = ct;
			this.trace = trace;
		}

		public void Import()
		{
			// The switcher must be initialised before any object is written through bdm.
			switcher.Init(bdm);

			ImportSharedScopeObjects();
			ImportSharedScopeMembership();

			switcher.OnSharedScopeObjectsImport(bdm);

			List<ISegmentInfo> siteCollectionsList = GetSiteCollections().ToList();
			List<string> nonEmptySiteCollectionIdList = siteCollectionsList.ConvertAll(si => si.ConfObjectComputerName);
			// CleanUp is given the names of every site collection the subclass reports, and it
			// runs before any of them is imported.
			bdm.CleanUp(nonEmptySiteCollectionIdList);

			List<string> importedScList = new List<string>();
			int siOffset = 0;
			// This is the object count at the start of the current batch; subtracting it from
			// bdm.ObjectCount gives the number of objects added since the last switch.
			int currObjCount = bdm.ObjectCount;

			foreach (ISegmentInfo isci in GetSiteCollections())
			{
				try
				{
					cancellationToken.ThrowIfCancellationRequested();

					ImportSiteCollectionObjects(isci);
					importedScList.Add(isci.ConfObjectComputerName);

					// siOffset still holds this site collection's zero-based position here, so the
					// first progress report shows 0.
					switcher.OnScImport(siOffset, nonEmptySiteCollectionIdList.Count);
				}
				catch (OperationCanceledException)
				{
					throw;
				}
				catch (Exception ex)
				{
					// A failure that happens while cancellation is pending is rethrown as
					// cancellation instead of being reported as a site-collection error.
					cancellationToken.ThrowIfCancellationRequested();

					OnScImportError(isci, ex);
					// If the switcher returns true the original exception is rethrown and the
					// whole import stops; otherwise it is reported through the event and the loop
					// moves on to the next site collection.
					if (switcher.OnScImportError(bdm, isci.SegmentIdString, ex))
					{
						throw;
					}

					RaiseImportErrorEvent(SeverityLevel.Error, CreateSiteCollectionImportException(isci, ex));
				}
				// The counter advances whether the site collection succeeded or failed, so
				// progress covers every attempted entry.
				siOffset++;
				// A failed site collection is not in importedScList, but the check still runs
				// after it, so a batch can close after a failure.
				if (switcher.IsScObjectsSwitchRequired(
					importedScList.AsReadOnly(), nonEmptySiteCollectionIdList.Count, bdm.ObjectCount - currObjCount))
				{
					ImportSiteCollectionScopeMembership();
					switcher.OnScObjectSwitch(bdm, importedScList.AsReadOnly());
					importedScList.Clear();
					currObjCount = bdm.ObjectCount;
				}
			}

			// This closes the final batch, which may be empty if a switch happened right after the
			// last site collection.
			ImportSiteCollectionScopeMembership();
			switcher.OnScObjectSwitch(bdm, importedScList);
			bdm.Flush();

			switcher.End(bdm, nonEmptySiteCollectionIdList);
		}

		protected void RaiseSchemaViolationImportErrorEvent(SeverityLevel severity)
		{
			RaiseImportErrorEvent(severity, new SnapshotSchemaViolationException());
		}

		public event ImportErrorEventHandler ImportErrorEvent;

		/// <summary>
		/// When nothing is subscribed, the error is dropped without being traced.
		/// </summary>
		protected virtual void RaiseImportErrorEvent(SeverityLevel severity, Exception ex)
		{
			if (ImportErrorEvent != null)
			{
				ImportErrorEvent(this, mpItemName, severity, ex);
			}
		}
	}

	/// <summary>
	/// Holds the policy hooks that CommonImporter.Import calls at fixed points: Init, then
	/// OnSharedScopeObjectsImport, then per site collection OnScImport or OnScImportError, then
	/// IsScObjectsSwitchRequired and OnScObjectSwitch, and finally End.
	/// </summary>
	public abstract class ImportStateSwitcher
	{
		protected ITraceLogger trace;

		protected string mpItemName;

		public ImportStateSwitcher(string mpItemName, ITraceLogger trace)
		{
			this.mpItemName = mpItemName;

			this.trace = trace;
		}

		public abstract void Init(BulkDataManager bdm);

		public abstract void OnSharedScopeObjectsImport(BulkDataManager bdm);

		public virtual void OnScImport(int scOffset, int scFullCount)
		{
			// This logs roughly ten times per run. For example, with scFullCount 25 the step is 2,
			// so offsets 0, 2, 4 are logged; with 5 the step is clamped to 1, so every offset is
			// logged.
			if (scOffset % Math.Max((scFullCount / 10), 1) != 0)
				return;

			trace.TraceInformation(
				"{0}: {1} of {2} verification or other scope(s) have been processed",
				mpItemName, scOffset, scFullCount
				);
		}

		public virtual bool OnScImportError(BulkDataManager bdm, string scPersistentId, Exception ex)
		{
			// By default only SQL client exceptions stop the import; all other errors are treated
			// as belonging to that site collection alone.
			return (ex is System.Data.SqlClient.SqlException);
		}

		public abstract bool IsScObjectsSwitchRequired(ICollection<string> objectGroupName, int fullScCount, int objectCount);

		public abstract void OnScObjectSwitch(BulkDataManager bdm, ICollection<string> objectGroupName);

		public abstract void End(BulkDataManager bdm, ICollection<string> actualScList);

		public abstract bool UseAclAnchors { get; }
	}

	/// <summary>
	/// Stores direct memberships as principal-to-groups lists in two maps, one for ordinary groups
	/// and one for containers, and answers transitive queries over both.
	/// </summary>
	public class MembershipBag
	{
		Dictionary<int, List<int>> groupMembershipDict = new Dictionary<int, List<int>>();
		Dictionary<int, List<int>> containerMembershipDict = new Dictionary<int, List<int>>();

		public MembershipBag() { }

		public void TrimExcess()
		{
			foreach (List<int> list in groupMembershipDict.Values)
			{
				list.TrimExcess();
			}

			foreach (List<int> list in containerMembershipDict.Values)
			{
				list.TrimExcess();
			}
		}

		public void AddMemberOf(int principal, int group)
		{
			AddMemberOf(principal, group, groupMembershipDict);
		}

		public void AddMemberOfSpGroup(int principal, int group)
		{
			AddMemberOf(principal, group, containerMembershipDict);
		}

		/// <summary>
		/// Duplicates are not filtered here; ComputeEffectiveMemberOf ignores them through its
		/// processed set.
		/// </summary>
		private static void AddMemberOf(int principal, int group, Dictionary<int, List<int>> membershipDict)
		{
			List<int> groupList;
			if (!membershipDict.TryGetValue(principal, out groupList))
			{
				groupList = new List<int>();
				membershipDict.Add(principal, groupList);
			}
			groupList.Add(group);
		}

		/// <summary>
		/// A new set is built on every call, holding every principal that has at least one entry in
		/// either map.
		/// </summary>
		public ICollection<int> PrincipalCollection
		{
			get
			{
				HashSet<int> result = new HashSet<int>();
				result.UnionWith(this.groupMembershipDict.Keys);
				result.UnionWith(this.containerMembershipDict.Keys);
				return result;
			}
		}

		/// <summary>
		/// Container memberships are always cleared; ordinary group memberships are kept when
		/// scopedGroupOnly is true.
		/// </summary>
		public void Clear(bool scopedGroupOnly)
		{
			this.containerMembershipDict.Clear();
			if (!scopedGroupOnly)
				this.groupMembershipDict.Clear();
		}

		/// <summary>
		/// Does a breadth-first walk across both maps, visiting each group only once, so cycles
		/// end. For example, if 1 is in group 10 and 10 is in container 20: with scopedGroupOnly
		/// false the result is {10, 20}; with true it is {20}, because 10 is still traversed but
		/// not returned.
		/// </summary>
		public ICollection<int> ComputeEffectiveMemberOf(int principal, bool scopedGroupOnly)
		{
			HashSet<int> result = new HashSet<int>();

			HashSet<int> processedGroups = new HashSet<int>();
			Queue<int> queue = new Queue<int>();

			queue.Enqueue(principal);

			while (queue.Count > 0)
			{
				int currPrincipal = queue.Dequeue();

				List<int> groupCollection;

				if (groupMembershipDict.TryGetValue(currPrincipal, out groupCollection))
				{
					foreach (int u in groupCollection)
					{
						if (!processedGroups.Contains(u))
						{
							processedGroups.Add(u);
							if (!scopedGroupOnly) { result.Add(u); }
							queue.Enqueue(u);
						}
					}
				}

				if (containerMembershipDict.TryGetValue(currPrincipal, out groupCollection))
				{
					foreach (int u in groupCollection)
					{
						if (!processedGroups.Contains(u))
						{
							processedGroups.Add(u);
							result.Add(u);
							queue.Enqueue(u);
						}
					}
				}
			}

			return result;
		}
	}
}
