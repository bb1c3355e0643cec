// Written from its callers (ChangeEntryParser, LdapChangeElemBuilder, LdapChangeParser,
// ClonedChangeSearchParser): the base of the handlers that turn one directory-synchronization entry
// into change records. Despite its name it is a class: the handlers call base(connection) and override
// its one abstract method, and they share its LDAP look-ups.
using System;
using System.Collections.Generic;
using System.DirectoryServices.Protocols;
using System.Security.Principal;
using Ellavan.ADA.AuditDataModel;

namespace Ellavan.ADA.Common
{
	public abstract class IChangeHandler
	{
		protected IChangeHandler(LdapConnection connection)
		{
			Connection = connection;
		}

		protected LdapConnection Connection { get; private set; }

		/// <summary>Change records of one directory-synchronization entry.</summary>
		public abstract IList<ADChangeElem> ProcessObjectChange(SearchResultEntry entry);

		/// <summary>
		/// The object as it stands now, found by its GUID (its name may have changed since the entry);
		/// null when it is gone or the search fails.
		/// </summary>
		protected SearchResultEntry GetObjectAndModifyChanges(string distinguishedName, Guid objectGuid, string[] attributes)
		{
			try
			{
				var request = new SearchRequest(string.Format("<GUID={0}>", objectGuid), "(objectClass=*)", SearchScope.Base, attributes);
				var response = (SearchResponse)Connection.SendRequest(request);
				if (response.Entries.Count > 0)
					return response.Entries[0];
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.TraceWarning("Object {0} ({1}) not read: {2}", distinguishedName, objectGuid, ex.Message);
			}
			return null;
		}

		/// <summary>The most derived class of the object (the last objectClass value); empty without one.</summary>
		protected string GetObjectClass(SearchResultEntry entry)
		{
			if (entry == null || !entry.Attributes.Contains("objectClass"))
				return string.Empty;
			object[] values = entry.Attributes["objectClass"].GetValues(typeof(string));
			return values.Length == 0 ? string.Empty : (string)values[values.Length - 1];
		}

		/// <summary>The objectSid in SDDL form; empty when the object has none.</summary>
		protected string GetSid(SearchResultEntry entry)
		{
			if (entry == null || !entry.Attributes.Contains("objectSid"))
				return string.Empty;
			object[] values = entry.Attributes["objectSid"].GetValues(typeof(byte[]));
			return values.Length == 0 ? string.Empty : new SecurityIdentifier((byte[])values[0], 0).Value;
		}

		/// <summary>
		/// Canonical name of a distinguished name: domain components as a DNS name, then the other
		/// components from the root down, e.g. "CN=A,OU=B,DC=x,DC=com" gives "x.com/B/A".
		/// </summary>
		protected string GetCanonicalName(string distinguishedName)
		{
			var domain = new List<string>();
			var path = new List<string>();
			foreach (string component in SplitDistinguishedName(distinguishedName))
			{
				int eq = component.IndexOf('=');
				string value = eq < 0 ? component : component.Substring(eq + 1);
				if (eq > 0 && component.Substring(0, eq).Trim().Equals("DC", StringComparison.OrdinalIgnoreCase))
					domain.Add(value);
				else
					path.Insert(0, value);
			}
			path.Insert(0, string.Join(".", domain.ToArray()));
			return string.Join("/", path.ToArray());
		}

		/// <summary>The time of a change as the UTC text the change records carry.</summary>
		protected static string convertTiDatetoUTCString(DateTime when)
		{
			return ADSnapshot.ConvertDateTimeToString(when.ToUniversalTime());
		}

		private static IEnumerable<string> SplitDistinguishedName(string distinguishedName)
		{
			int start = 0;
			for (int i = 0; i < distinguishedName.Length; i++)
			{
				if (distinguishedName[i] == '\\')
				{
					i++;
				}
				else if (distinguishedName[i] == ',')
				{
					yield return distinguishedName.Substring(start, i - start);
					start = i + 1;
				}
			}
			if (start < distinguishedName.Length)
				yield return distinguishedName.Substring(start);
		}
	}

	/// <summary>
	/// Handler of a deleted object: one change record for the object, named by the entry it left.
	/// </summary>
	public class DeleteChangeHandler : IChangeHandler
	{
		public DeleteChangeHandler(LdapConnection connection)
			: base(connection)
		{
		}

		public override IList<ADChangeElem> ProcessObjectChange(SearchResultEntry entry)
		{
			var change = new ADChangeElem();
			change.DistinguishedName = entry.DistinguishedName;
			change.PreviousDistinguishedName = entry.DistinguishedName;
			change.Name = new Ellavan.Common.ActiveDirectory.DistinguishedName(entry.DistinguishedName).Value;
			change.ctChangeType = ChangeType.Remove;
			change.strObjectPath = GetCanonicalName(entry.DistinguishedName);
			change.strObjectPath_New = change.strObjectPath;
			if (entry.Attributes.Contains("objectGUID"))
				change.strObjectGuid = new Guid((byte[])entry.Attributes["objectGUID"].GetValues(typeof(byte[]))[0]).ToString("N");
			change.strObjectType = GetObjectClass(entry);
			change.when = DateTime.UtcNow;
			change.WhenChanged = convertTiDatetoUTCString(change.when);
			return new List<ADChangeElem> { change };
		}
	}
}
