using System;
using System.Collections;
using System.Diagnostics;
using System.DirectoryServices;
using Ellavan.ADA.AuditDataModel;

namespace Ellavan.ADA.Common.EventAnalysis
{
	/// <summary>
	/// Finds the directory object a security-log entry is about and builds or updates its change record
	/// (EventBasedEntryHandler, MembershipEventBasedEntryHandler, ChangeEventAnalyzer).
	/// </summary>
	public class AdObjectResolver
	{
		private readonly DeletedObjectsSearcher _deletedObjectsSearcher;
		private readonly bool _createChangesFromEvents;

		public AdObjectResolver(DeletedObjectsSearcher deletedObjectsSearcher, bool createChangesFromEvents)
		{
			_deletedObjectsSearcher = deletedObjectsSearcher;
			_createChangesFromEvents = createChangesFromEvents;
		}

		/// <summary>
		/// A new record for the entry's object (by its SID), copied from what the searcher finds, without
		/// details; null when the searcher finds nothing.
		/// </summary>
		public static ADChangeElem TryCreateChangeElement(ELEntry entry, IAdChangeSearcher searcher)
		{
			if (searcher == null || string.IsNullOrEmpty(entry.ObjectSid))
				return null;
			ADChangeElem found = searcher.FindBySid(entry.ObjectSid);
			if (found == null)
				return null;
			ADChangeElem result = new ADChangeElem(found);
			result.arrDetails.Clear();
			return result;
		}

		/// <summary>Sets the entry's actor and time on the record, as a Modify.</summary>
		public static void MarkModifiedBy(ADChangeElem change, ELEntry entry, string whoChanged)
		{
			change.ctChangeType = ChangeType.Modify;
			change.hWhoChanged = new Hashtable();
			change.hWhoChanged[whoChanged] = entry.m_dt;
			change.ww_timespamp = entry.m_timestamp;
			change.when = entry.m_dt;
		}

		/// <summary>
		/// Adds the detail to the first modified record of the entry's object, moving its actor and time
		/// forward for a newer entry; with no such record and creation on, a record is made for it.
		/// </summary>
		public void ProcessComputerAccountChanges(EventBasedChangesContainer container, ELEntry entry, ADChangeDetails details, string whoChanged)
		{
			foreach (ADChangeElem change in container.GetChangesByObjectSid(entry))
			{
				if (change.ctChangeType != ChangeType.MODIFIED)
					continue;
				change.arrDetails.Add(details);
				if (change.ww_timespamp < entry.m_timestamp)
				{
					change.hWhoChanged[whoChanged] = entry.m_dt;
					change.ww_timespamp = entry.m_timestamp;
					change.when = entry.m_dt;
				}
				return;
			}

			if (!_createChangesFromEvents)
				return;
			ADChangeElem created = TryCreateChangeElement(entry, _deletedObjectsSearcher);
			if (created == null)
				return;
			created.ctChangeType = ChangeType.MODIFIED;
			created.hWhoChanged = (Hashtable)details.hWhoChanged.Clone();
			created.arrDetails.Add(details);
			container.AddChange(created);
		}

		/// <summary>
		/// Looks up "domain\account" in the domain named by its NetBIOS name and sets the record's distinguished
		/// name; it stays empty when the account is not found or the directory cannot be read.
		/// </summary>
		public static void ConstructFullyQualifiedADsPathForNetbiosName(string accountName, string netbiosDomain, ADChangeElem element)
		{
			if (string.IsNullOrEmpty(accountName) || string.IsNullOrEmpty(netbiosDomain))
				return;
			try
			{
				using (DirectoryEntry root = new DirectoryEntry("LDAP://" + netbiosDomain))
				using (DirectorySearcher searcher = new DirectorySearcher(root, "(sAMAccountName=" + EscapeFilterValue(accountName) + ")", new[] { "distinguishedName" }))
				{
					SearchResult result = searcher.FindOne();
					if (result != null && result.Properties["distinguishedName"].Count > 0)
						element.DistinguishedName = (string)result.Properties["distinguishedName"][0];
				}
			}
			catch (Exception ex)
			{
				Trace.TraceWarning("AdObjectResolver: {0}\\{1} not resolved. {2}", netbiosDomain, accountName, ex.Message);
			}
		}

		private static string EscapeFilterValue(string value)
		{
			return value.Replace("\\", "\\5c").Replace("*", "\\2a").Replace("(", "\\28").Replace(")", "\\29").Replace("\0", "\\00");
		}
	}
}
