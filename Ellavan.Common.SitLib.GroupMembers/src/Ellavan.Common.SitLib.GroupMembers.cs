/*
 * Supports paged listing of group members. A paged lookup hands each MemberSearchRequest to an
 * inner group-members lookup, taking the page size and the continuation mark from that request,
 * and answers with a MemberSearchResult that carries the members and the mark for the next page.
 * The local-group searches page through NetApi enumerations inside an impersonation runner. They
 * keep the native resume handle in a field, so each call continues where the last one stopped.
 * Helpers read typed LDAP attribute values, escape filter text, query LSA domain SIDs and DNS
 * names, and read or replace the last sub-authority of a SID.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Collections;
using System.DirectoryServices;
using System.DirectoryServices.Protocols;
using System.Text;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Security.Principal;
using Ellavan.Common.SitLib.AsyncUtil;
using Ellavan.Common.SitLib.AsyncUtil.Paging;
using Ellavan.Common.SitLib.Utils;
namespace Ellavan.Common.SitLib.GroupMembers {
/// <summary>
/// Carries the members gathered before a failure in PartialResult; the message is null and the
/// original error is kept as the inner exception.
/// </summary>
public class PartialResultException : Exception
{
	public PartialResultException(MemberSearchResult result, Exception innerException) : base(null, innerException)
	{
		this.PartialResult = result;
	}

	public MemberSearchResult PartialResult {get;}
}
/// <summary>
/// Adapts the generic paged lookup base to member searches: the base asks this class for each
/// request's page size and continuation mark, and the work goes to the inner lookup created in the
/// constructor, which this class also disposes.
/// </summary>
public class GroupMembersPagedAsyncLookupImpl : Ellavan.Common.SitLib.AsyncUtil.Paging.PagedAsyncLookupBase<MemberSearchRequest,MemberSearchResult>, IDisposable
{
	private bool disposedValue = false;

	/// <summary>
	/// Leaves ThrowPartialResult at the inner lookup's own default, unlike the two server-name
	/// constructors, which set it explicitly.
	/// </summary>
	public GroupMembersPagedAsyncLookupImpl(Action<Action> impersonationContextRunner, ILog logger) : base()
	{
		this.lookup = new GroupMembersLookup(impersonationContextRunner, logger);
	}

	/// <summary>
	/// Targets the given server and sets ThrowPartialResult to false; the next constructor is the
	/// same but lets the caller choose that flag.
	/// </summary>
	public GroupMembersPagedAsyncLookupImpl(string serverName, Action<Action> impersonationContextRunner, ILog logger) : base()
	{
		this.lookup = new GroupMembersLookup(serverName, impersonationContextRunner, logger){ThrowPartialResult = false};
	}

	public GroupMembersPagedAsyncLookupImpl(string serverName, Action<Action> impersonationContextRunner, bool throwPartialresult, ILog logger) : base()
	{
		this.lookup = new GroupMembersLookup(serverName, impersonationContextRunner, logger){ThrowPartialResult = throwPartialresult};
	}

	protected override int GetPageSize(MemberSearchRequest tr)
	{
		return tr.PageSize;
	}

	protected override byte[] GetContinuationMark(MemberSearchRequest t)
	{
		return t.ContinuationMark;
	}

	/// <summary>
	/// Standard dispose pattern: the inner lookup is disposed only when called with disposing true
	/// and only if it implements IDisposable, and disposedValue makes repeated calls do nothing.
	/// </summary>
	protected virtual void Dispose(bool disposing)
	{
		if (!this.disposedValue)
		{
			if (disposing)
			{
				IDisposable disposableLookup = (object) this.lookup as IDisposable;
				if (disposableLookup != null)
				{
					disposableLookup.Dispose();
				}

			}

			this.disposedValue = true;
		}

	}

	public void Dispose()
	{
		Dispose(true);
	}
}
/// <summary>
/// One page request: the principal whose members are wanted, how many to return, and an opaque mark
/// that the paged lookup reads through GetContinuationMark.
/// </summary>
public class MemberSearchRequest
{
#region Public Properties

	/// <summary>
	/// Leaves AdditionalAttributes null; only the three-argument constructor creates the empty list
	/// that attribute requests are added to.
	/// </summary>
	public MemberSearchRequest()
	{
	}

	public MemberSearchRequest(PrincipalInfo pi, int pageSize, byte[] conMark)
	{
		this.Principal = pi;
		this.PageSize = pageSize;
		this.ContinuationMark = conMark;
		this.AdditionalAttributes = new List<AttributeRequestInfo>();
	}

	public PrincipalInfo Principal { get; private set; }

	public ICollection<AttributeRequestInfo> AdditionalAttributes { get; private set; }

	public int PageSize { get; set; }

	public byte[] ContinuationMark { get; set; }
#endregion
}
/// <summary>
/// One page of members for a requested principal, plus the mark that a following request can carry.
/// </summary>
public class MemberSearchResult
{
#region Public Properties

	/// <summary>
	/// Starts with an empty member collection; RequestedPrincipal and ContinuationMark stay null.
	/// </summary>
	public MemberSearchResult()
	{
		this.Members = new Collection<PrincipalInfo>();
	}

	/// <summary>
	/// The principal is cloned, so later changes to the caller's object don't alter the result, and
	/// pi must not be null; the member collection and the mark are kept by reference.
	/// </summary>
	public MemberSearchResult(PrincipalInfo pi, ICollection<PrincipalInfo> members, byte[] serializedContinuationMark)
	{
		this.RequestedPrincipal = (PrincipalInfo)pi.Clone();
		this.Members = members;
		this.ContinuationMark = serializedContinuationMark;
	}

	public PrincipalInfo RequestedPrincipal { get; private set; }

	public ICollection<PrincipalInfo> Members { get; private set; }

	public byte[] ContinuationMark { get; private set; }
#endregion
}
public class PrincipalInfo : ICloneable
{
#region Public Properties

	public string DistinguishedName { get; set; }

	public byte[] BinarySid { get; set; }

	public IDictionary AdditionalAttributes { get; private set; } = new Hashtable();

	public string LogonName { get; set; }

	public bool? IsSecurityPrincipal { get; set; }

	public bool? IsGroup { get; set; }

	public GroupType GroupType { get; set; }

	public bool? IsGroupSecurityEnabled { get; set; }
#endregion

#region ICloneable Members

	/// <summary>
	/// MemberwiseClone copies every property shallowly, so the SID array and the attribute table
	/// are then replaced with copies; the values inside the table are still shared between both
	/// objects.
	/// </summary>
	public object Clone()
	{
		PrincipalInfo pi = (PrincipalInfo) MemberwiseClone();
		if (this.BinarySid is object)
		{
			pi.BinarySid = (byte[]) BinarySid.Clone();
		}

		if (this.AdditionalAttributes is object)
		{
			pi.AdditionalAttributes = new Hashtable(AdditionalAttributes);
		}

		return pi;
	}
#endregion
}
/// <summary>
/// Names an extra attribute to fetch with each member, together with the IsGcReplicated flag; it
/// has no setters, so Clone simply builds a new one from the same values.
/// </summary>
public class AttributeRequestInfo : ICloneable
{
#region Public Properties

	public AttributeRequestInfo(string name, bool isGcReplicated)
	{
		this.Name = name;
		this.IsGcReplicated = isGcReplicated;
	}

	public string Name { get; }

	public bool IsGcReplicated { get; }

#endregion

#region ICloneable Members

	public object Clone()
	{
		return new AttributeRequestInfo(this.Name, this.IsGcReplicated);
	}
#endregion
}
}

namespace Ellavan.Common.SitLib.GroupMembers.AdGroup {
/// <summary>
/// Domain facts about the local server, filled in within this assembly through the internal
/// setters.
/// </summary>
public class FarmServerDomainInfo
{
#region Public Properties

	/// <summary>
	/// True when the local users domain SID equals the directory domain SID; SecurityIdentifier
	/// overloads == to compare SID values rather than references.
	/// </summary>
	public bool DomainController
	{
		get { return this.LocalUsersDomainSid == this.AdDomainSid; }
	}

	public SecurityIdentifier LocalUsersDomainSid { get; internal set; }

	public string LocalUsersDomainName { get; internal set; }

	public string BuiltinDomainName { get; internal set; }

	public SecurityIdentifier AdDomainSid { get; internal set; }

	public string AdDomainFullyQualifiedName { get; internal set; }

	public string AdForestFullyQualifiedName { get; internal set; }
#endregion
}
}

namespace Ellavan.Common.SitLib.GroupMembers.AdGroup {
/// <summary>
/// Plain record of one domain's names and SID, with no logic of its own.
/// </summary>
internal class DomainInfo
{
#region Public Properties

	public string DistinguishedName { get; set; }

	public SecurityIdentifier Sid { get; set; }

	public string Name { get; set; }

	public string PrincipalName { get; set; }

	public string FullyQualifiedDomainName { get; set; }

	public string ForestName { get; set; }
#endregion
}
}
namespace Ellavan.Common.SitLib.GroupMembers.AdUtils
{
	/// <summary>
	/// Reads values from the attribute tables of both System.DirectoryServices and
	/// System.DirectoryServices.Protocols search results, and escapes text for LDAP filters.
	/// </summary>
	public static class AdHelper
	{
		/// <summary>
		/// Returns false with a null list when the property is absent, and true with an empty list
		/// when it is present but null. Keys are first copied into a case-insensitive dictionary,
		/// so "member" and "Member" both match. Each entry is cast to DirectoryAttribute, whose
		/// GetValues accepts only string or byte[] as the element type.
		/// </summary>
		public static bool TryGetPropertyValues<T>(IDictionary pc, string propertyName, out IList<T> valueList)
		{
			valueList = null;
			IDictionary<string, object> properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

			foreach (string key in pc.Keys)
			{
				properties[key] = pc[key];
			}

			if (!properties.ContainsKey(propertyName))
			{
				return false;
			}

			valueList = new List<T>();
			DirectoryAttribute attribute = (DirectoryAttribute) properties[propertyName];
			if (attribute == null)
			{
				return true;
			}

			foreach (T v in attribute.GetValues(typeof(T)))
			{
				valueList.Add(v);
			}

			return true;
		}

		/// <summary>
		/// Same lookup, but an absent property gives an empty list instead of false, so callers can
		/// iterate without checking.
		/// </summary>
		internal static IList<T> GetPropertyValues<T>(IDictionary pc, string propertyName)
		{
			IList<T> results;
			if (!TryGetPropertyValues<T>(pc, propertyName, out results))
			{
				results = new List<T>();
			}

			return results;
		}

		/// <summary>
		/// Returns the attribute table of either search result kind; any other object, null
		/// included, gives an empty Hashtable.
		/// </summary>
		internal static IDictionary GetAttributes(object searchResult)
		{
			IDictionary pc = new Hashtable();

			SearchResult sr = searchResult as SearchResult;
			if (sr != null)
			{
				return sr.Properties;
			}

			SearchResultEntry sre = searchResult as SearchResultEntry;
			if (sre != null)
			{
				return sre.Attributes;
			}

			return pc;
		}

		/// <summary>
		/// Escape an LDAP query string 
		/// </summary>
		/// <param name="str">string represents LDAP query</param>
		/// <returns>escaped LDAP string</returns>
		/// <remarks>the special chars in LDAP query are * ( ) /0 \</remarks>
		internal static string EscapeLdapQuery(string str)
		{
			// Each special character becomes a backslash and two hex digits of its code, so
			// "a*(b)" becomes "a\2A\28b\29" and a backslash becomes "\5C"; all other characters
			// pass unchanged.
			string specialChars = "\\*()\0";
			StringBuilder ldapQuery = new StringBuilder();

			foreach (char c in str.ToCharArray())
			{
				if (specialChars.Contains(c.ToString()))
				{
					ldapQuery.AppendFormat("\\{0:X2}", (int) c);
				}
				else
				{
					ldapQuery.Append(c);
				}
			}

			return ldapQuery.ToString();
		}
	}
}

namespace Ellavan.Common.SitLib.GroupMembers.Lsa
{
	/// <summary>
	/// Reads domain facts through an LSA policy; each query buffer is freed once its data has been
	/// copied into managed objects.
	/// </summary>
	internal static class LsaPolicyUtils
	{
		public static SecurityIdentifier GetAccountDomainSid(LsaPolicy policy)
		{
			return GetDomainSid(policy, typeof(PolicyAccountDomainInfo));
		}

		public static SecurityIdentifier GetPrimaryDomainSid(LsaPolicy policy)
		{
			return GetDomainSid(policy, typeof(PolicyPrimaryDomainInfo));
		}

		/// <summary>
		/// sidType chooses the information class. Any other type still queries account-domain
		/// information but yields null, since neither parsing branch runs. The SID is built while
		/// the buffer is still valid, and only then is the buffer freed. A failed free throws a
		/// Win32Exception carrying the converted status.
		/// </summary>
		[SecurityPermissionAttribute(SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
		public static SecurityIdentifier GetDomainSid(LsaPolicy policy, Type sidType)
		{
			SecurityIdentifier resultSid = null;
			PolicyInformationClass policyInformationClass = PolicyInformationClass.PolicyAccountDomainInformation;

			if (sidType == typeof(PolicyAccountDomainInfo))
			{
				policyInformationClass = PolicyInformationClass.PolicyAccountDomainInformation;
			}
			else if (sidType == typeof(PolicyPrimaryDomainInfo))
			{
				policyInformationClass = PolicyInformationClass.PolicyPrimaryDomainInformation;
			}

			// A zero buffer skips both parsing and freeing, and the method returns null.
			IntPtr buffer = policy.GetLsaInfo(policyInformationClass);
			if (buffer != IntPtr.Zero)
			{
				if (sidType == typeof(PolicyAccountDomainInfo))
				{
					PolicyAccountDomainInfo info = (PolicyAccountDomainInfo) Marshal.PtrToStructure(buffer, typeof(PolicyAccountDomainInfo));
					if (info.DomainSid != IntPtr.Zero)
					{
						resultSid = new SecurityIdentifier(info.DomainSid);
					}
				}
				else if (sidType == typeof(PolicyPrimaryDomainInfo))
				{
					PolicyPrimaryDomainInfo primaryInfo = (PolicyPrimaryDomainInfo) Marshal.PtrToStructure(buffer, typeof(PolicyPrimaryDomainInfo));
					if (primaryInfo.Sid != IntPtr.Zero)
					{
						resultSid = new SecurityIdentifier(primaryInfo.Sid);
					}
				}

				uint lrc = NativeMethods.LsaFreeMemory(buffer);
				if (lrc != 0)
				{
					throw new Win32Exception(NativeMethods.LsaNtStatusToWinError(lrc));
				}
			}

			return resultSid;
		}

		[SecurityPermissionAttribute(SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
		public static string GetDomainDnsName(LsaPolicy policy)
		{
			return GetDnsName(policy, false);
		}

		[SecurityPermissionAttribute(SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
		public static string GetForestDnsName(LsaPolicy policy)
		{
			return GetDnsName(policy, true);
		}

		/// <summary>
		/// Both names come from one DNS-domain query. Length counts bytes, so it is halved to get
		/// UTF-16 characters; for example, 22 bytes give 11 characters. A null string buffer leaves
		/// the result null.
		/// </summary>
		[SecurityPermissionAttribute(SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
		internal static string GetDnsName(LsaPolicy policy, bool forest)
		{
			string resultName = null;
			PolicyInformationClass policyInformationClass = PolicyInformationClass.PolicyDnsDomainInformation;

			IntPtr buffer = policy.GetLsaInfo(policyInformationClass);
			if (buffer != IntPtr.Zero)
			{
				PolicyDnsDomainInfo info = (PolicyDnsDomainInfo) Marshal.PtrToStructure(buffer, typeof(PolicyDnsDomainInfo));
				IntPtr bufferptr = IntPtr.Zero;
				int length = 0;
				if (forest)
				{
					bufferptr = info.DnsForestName.Buffer;
					length = info.DnsForestName.Length;
				}
				else
				{
					bufferptr = info.DnsDomainName.Buffer;
					length = info.DnsDomainName.Length;
				}

				if (bufferptr != IntPtr.Zero)
				{
					resultName = Marshal.PtrToStringUni(bufferptr, length / 2);
				}

				uint lrc = NativeMethods.LsaFreeMemory(buffer);
				if (lrc != 0)
				{
					throw new Win32Exception(NativeMethods.LsaNtStatusToWinError(lrc));
				}
			}

			return resultName;
		}
	}

	/// <summary>
	/// P/Invoke declarations for the LSA calls; their statuses are NTSTATUS values, which
	/// LsaNtStatusToWinError turns into Win32 codes before they are thrown.
	/// </summary>
	internal static class NativeMethods
	{
		internal const int errorSuccess = 0;

		internal static IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

		[DllImport("advapi32.dll", EntryPoint = "LsaOpenPolicy", CharSet = CharSet.Unicode, SetLastError = true)]
		internal extern static uint LsaOpenPolicy(IntPtr systemName, ref LsaObjectAttributes objectAttributes, PolicyObjectAccessRights desiredAccess, ref IntPtr policyHandle);

		[DllImport("advapi32.dll", EntryPoint = "LsaQueryInformationPolicy", CharSet = CharSet.Unicode, SetLastError = true)]
		internal extern static uint LsaQueryInformationPolicy(IntPtr policyHandle, PolicyInformationClass informationClass, out IntPtr buffer);

		[DllImport("advapi32.dll", EntryPoint = "LsaClose", CharSet = CharSet.Unicode, SetLastError = true)]
		internal extern static uint LsaClose(IntPtr objectHandle);

		[DllImport("advapi32.dll", EntryPoint = "LsaNtStatusToWinError", CharSet = CharSet.Unicode, SetLastError = true)]
		internal extern static int LsaNtStatusToWinError(uint status);

		[DllImport("advapi32.dll", EntryPoint = "LsaFreeMemory", CharSet = CharSet.Unicode, SetLastError = true)]
		internal extern static uint LsaFreeMemory(IntPtr buffer);
	}
}

namespace Ellavan.Common.SitLib.GroupMembers.LocalGroup
{
	/// <summary>
	/// Pages through every user on a server and keeps those whose primary group ID equals GroupRid;
	/// the resume handle lives in a field, so each SearchSync call continues the enumeration where
	/// the previous one stopped.
	/// </summary>
	internal class PageAsyncSearchByPrimaryGroupId : PageThreadPooledSearch<NetApi.USER_INFO_3>
	{
		private IntPtr resumeHandle = (IntPtr) (0);
		private Action<Action> impersonationContextRunner;
		public string ServerName { get; }

		public int GroupRid { get; }

		public PageAsyncSearchByPrimaryGroupId(string serverName, int groupRid, int pageSize, Action<Action> impersonationContextRunner) : base(pageSize)
		{
			this.ServerName = serverName;
			this.GroupRid = groupRid;
			this.impersonationContextRunner = impersonationContextRunner;
		}

		#region Class Overriden Members

		protected override ICollection<NetApi.USER_INFO_3> SearchSync(AsyncResult iar)
		{
			// The byte budget for each native call grows with the page size: a PageSize of 100
			// asks for at most 8500 bytes per call.
			uint maxBufferSize = (uint) (85 * this.PageSize);
			List<NetApi.USER_INFO_3> result = new List<NetApi.USER_INFO_3>();
			this.impersonationContextRunner(delegate ()
			{
				bool moreDataAvailable;
				// Keeps fetching batches until enough matches are collected; a batch's matches are
				// added whole, so 8 found plus 5 in the next batch gives a page of 13 when
				// PageSize is 10.
				while (result.Count < this.PageSize)
				{
					// Checked before each native call, so an aborted search stops between batches
					// with OperationCanceledException.
					if (iar.Aborted)
					{
						throw new OperationCanceledException();
					}

					ICollection<NetApi.USER_INFO_3> users = NetApi.NetApiUtils.EnumerateLocalUsers<NetApi.USER_INFO_3>(this.ServerName, maxBufferSize, ref this.resumeHandle, out moreDataAvailable);
					foreach (NetApi.USER_INFO_3 ui3 in users)
					{
						if (ui3.usri3_primary_group_id == this.GroupRid)
						{
							result.Add(ui3);
						}
					}

					// With no more data the loop ends even when the page is short, and the search
					// reports that it is done (the local flag shadows the base class field).
					if (!moreDataAvailable)
					{
						this.moreDataAvailable = false;
						break; // while
					}
				}
			}
			);
			return result;
		}
		#endregion
	}
}

namespace Ellavan.Common.SitLib.GroupMembers.LocalGroup
{
	/// <summary>
	/// Pages through the members of a named local group on a server, continuing the native
	/// enumeration through the resume handle field across SearchSync calls.
	/// </summary>
	internal class PageAsyncSearchByGroupMembers : PageThreadPooledSearch<NetApi.LocalGroupMembersInfo2>
	{
		public string ServerName { get; }

		public string GroupName { get; }

		private IntPtr resumeHandle = IntPtr.Zero;
		private Action<Action> impersonationContextRunner;

		public PageAsyncSearchByGroupMembers(string serverName, string groupName, int pageSize, Action<Action> impersonationContextRunner) : base(pageSize)
		{
			this.ServerName = serverName;
			this.GroupName = groupName;
			this.impersonationContextRunner = impersonationContextRunner;
		}

		#region Class Overriden Members

		protected override ICollection<NetApi.LocalGroupMembersInfo2> SearchSync(AsyncResult iar)
		{
			uint maxBufferSize = (uint) (85 * this.PageSize);
			List<NetApi.LocalGroupMembersInfo2> result = new List<NetApi.LocalGroupMembersInfo2>();
			this.impersonationContextRunner(delegate ()
			{
				bool moreDataAvailable;
				// Whole batches are appended, so a page may hold more than PageSize entries.
				while (result.Count < this.PageSize)
				{
					if (iar.Aborted)
					{
						throw new OperationCanceledException();
					}

					try
					{
						ICollection<NetApi.LocalGroupMembersInfo2> members = NetApi.NetApiUtils.EnumerateLocalGroupMembers(this.ServerName, this.GroupName, maxBufferSize, ref this.resumeHandle, out moreDataAvailable);
						result.AddRange(members);
					}
					catch (Win32Exception err)
					{
						// A missing group ends the search with whatever has been collected instead
						// of failing; any other native error propagates.
						if (err.NativeErrorCode == NetApi.NetApiUtils.ErrorNoSuchAlias)
						{
							moreDataAvailable = false;
						}
						else
						{
							throw;
						}
					}

					if (!moreDataAvailable)
					{
						this.moreDataAvailable = false;
						break; // While
					}
				}
			}
			);
			return result;
		}
		#endregion
	}
}

namespace Ellavan.Common.SitLib.GroupMembers.NetApi
{
	/// <summary>
	/// Managed copy of one native group-member entry; the constructor copies the SID from its
	/// pointer, so it must run before the native buffer is freed.
	/// </summary>
	internal struct LocalGroupMembersInfo2
	{
		public SecurityIdentifier Sid;
		public SidNameUse SidUsage;
		public string DomainAndName;

		/// <summary>
		/// Initializes a new instance of the <see cref="LocalGroupMembersInfo2"/> struct.
		/// </summary>
		/// <param name="lmi2">converted LOCALGROUP_MEMBERS_INFO_2 struct obtained from pointer</param>
		public LocalGroupMembersInfo2(LOCALGROUP_MEMBERS_INFO_2 lmi2)
		{
			this.Sid = new SecurityIdentifier(lmi2.Sid);
			this.SidUsage = lmi2.SidUsage;
			this.DomainAndName = lmi2.DomainAndName;
		}
	}

	/// <summary>
	/// Wrappers over the NetApi enumeration calls; each one marshals the native buffer into managed
	/// entries and then frees it.
	/// </summary>
	internal static class NetApiUtils
	{
		public const uint NerrSuccess = 0;
		public const uint MaxPrefferedLength = 0xFFFFFFFF;
		public const uint ErrorMoreData = 234;
		public const uint ErrorNoSuchAlias = 1376;

		/// <summary>
		/// Level 2 returns the SID, the SID use and the domain-qualified name of each member.
		/// ErrorMoreData counts as success and sets moreData, so the caller calls again with the
		/// updated resumeHandle.
		/// </summary>
		[SecurityPermissionAttribute(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
		internal static ICollection<LocalGroupMembersInfo2> EnumerateLocalGroupMembers(string serverName, string groupName, uint maxBufferSize, ref IntPtr resumeHandle, out bool moreData)
		{
			uint level = 2;
			List<LocalGroupMembersInfo2> result = new List<LocalGroupMembersInfo2>();
			uint entriesRead = 0;
			uint totalEntries = 0;
			IntPtr buffer = IntPtr.Zero;

			int operationStatus = NativeMethods.NetLocalGroupGetMembers(serverName, groupName, level, out buffer, maxBufferSize, out entriesRead, out totalEntries, ref resumeHandle);
			if (operationStatus != NerrSuccess && operationStatus != ErrorMoreData)
			{
				throw new Win32Exception(operationStatus);
			}

			try
			{
				// Entries lie back to back, so the pointer advances by the struct size each time;
				// the finally block frees the buffer even when marshaling throws.
				IntPtr pointer = buffer;
				for (int i = 0; i < entriesRead; i++)
				{
					LOCALGROUP_MEMBERS_INFO_2 gm = (LOCALGROUP_MEMBERS_INFO_2) Marshal.PtrToStructure(pointer, typeof(LOCALGROUP_MEMBERS_INFO_2));
					result.Add(new LocalGroupMembersInfo2(gm));
					pointer = pointer + Marshal.SizeOf(gm);
				}
			}
			finally
			{
				NativeMethods.NetApiBufferFree(buffer);
			}

			moreData = (operationStatus == ErrorMoreData);

			return result;
		}

		/// <summary>
		/// Enumerate users und a local server
		/// </summary>
		/// <typeparam name="T">USER_INFO_0 or USER_INFO_3</typeparam>
		/// <param name="serverName">The DNS or NetBIOS name of the remote server.</param>
		/// <param name="maxBufferSize">maximum amount of data expected</param>
		/// <param name="resumeHandle">resume handle for subsequent calls</param>
		/// <param name="moreData">whether there is more data</param>
		/// <returns>the users</returns>
		internal static ICollection<T> EnumerateLocalUsers<T>(string serverName, uint maxBufferSize, ref IntPtr resumeHandle, out bool moreData)
		{
			// Only USER_INFO_0 and USER_INFO_3 map to a level, so any other T throws before any
			// native call is made.
			uint level;
			if (typeof(T) == typeof(USER_INFO_0))
			{
				level = 0;
			}
			else if (typeof(T) == typeof(USER_INFO_3))
			{
				level = 3;
			}
			else
			{
				throw new ArgumentOutOfRangeException("T", typeof(T), null);
			}

			uint filter = 0;
			List<T> result = new List<T>();
			uint entriesRead = 0;
			uint totalEntries = 0;
			IntPtr buffer = IntPtr.Zero;

			int operationStatus = 0;

			operationStatus = NativeMethods.NetUserEnum(serverName, level, filter, out buffer, maxBufferSize, out entriesRead, out totalEntries, ref resumeHandle);
			if (operationStatus != 0 && operationStatus != ErrorMoreData)
			{
				throw new Win32Exception(operationStatus);
			}

			try
			{
				IntPtr pointer = buffer;
				for (int i = 0; i < entriesRead; i++)
				{
					T gm = (T) Marshal.PtrToStructure(pointer, typeof(T));
					result.Add(gm);
					// gm is boxed so that SizeOf measures the marshaled size of its runtime type,
					// since T is unconstrained.
					pointer = pointer + Marshal.SizeOf((object) gm);
				}
			}
			finally
			{
				NativeMethods.NetApiBufferFree(buffer);
			}

			moreData = (operationStatus == ErrorMoreData);

			return result;
		}
	}
}

namespace Ellavan.Common.SitLib.GroupMembers.AdvApi
{
	/// <summary>
	/// Reads or replaces the relative ID, the last sub-authority of a SID, by pinning its binary
	/// form and using native pointer helpers on it.
	/// </summary>
	internal static class SidUtils
	{
		/// <summary>
		/// Gets the rid from SID.
		/// </summary>
		/// <param name="sid">The sid.</param>
		/// <returns>relative ID</returns>
		[SecurityPermissionAttribute(SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
		internal static int GetRidFromSid(SecurityIdentifier sid)
		{
			// Copies the SID to bytes and reads the RID from them; for example,
			// S-1-5-21-1-2-3-1000 gives 1000.
			byte[] array = new byte[sid.BinaryLength];
			sid.GetBinaryForm(array, 0);

			return GetRidFromSid(array);
		}

		/// <summary>
		/// Get the relative ID for a sid
		/// </summary>
		/// <param name="binarySid">Binary representation of sid</param>
		/// <returns>relative ID</returns>
		[SecurityPermissionAttribute(SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
		internal static int GetRidFromSid(byte[] binarySid)
		{
			// The array is pinned so the native helpers get a stable address; the sub-authority
			// count gives the index of the last one, and the IsAllocated check frees the handle
			// only if pinning succeeded.
			GCHandle pinSid = new GCHandle();

			try
			{
				//pin the sid
				pinSid = GCHandle.Alloc(binarySid, GCHandleType.Pinned);

				//Get a pointer to the sub authority count
				int subAuthorityCount = Marshal.ReadInt32(NativeMethods.GetSidSubAuthorityCount(pinSid.AddrOfPinnedObject()));

				//read the last subAuthority
				return Marshal.ReadInt32(NativeMethods.GetSidSubAuthority(pinSid.AddrOfPinnedObject(), subAuthorityCount - 1));
			}
			finally
			{
				if (pinSid.IsAllocated)
				{
					pinSid.Free();
				}
			}
		}

		/// <summary>
		/// Sets the rid portion of a sid.
		/// </summary>
		/// <param name="sid">sid to process</param>
		/// <param name="newRid">new relative id</param>
		/// <returns>processed sid</returns>
		[SecurityPermissionAttribute(SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
		internal static SecurityIdentifier SetRidToSid(SecurityIdentifier sid, int newRid)
		{
			// Works on a copy of the binary form, so the passed SID is unchanged:
			// S-1-5-21-1-2-3-1000 with newRid 1001 gives a new S-1-5-21-1-2-3-1001.
			byte[] array = new byte[sid.BinaryLength];
			sid.GetBinaryForm(array, 0);
			GCHandle hSid = new GCHandle();

			try
			{
				//pin the sid
				hSid = GCHandle.Alloc(array, GCHandleType.Pinned);

				//overwrite the old rid
				int count = Marshal.ReadInt32(NativeMethods.GetSidSubAuthorityCount(hSid.AddrOfPinnedObject()));
				int offset = count - 1;
				Marshal.WriteInt32(NativeMethods.GetSidSubAuthority(hSid.AddrOfPinnedObject(), offset), newRid);

				// Create a new object 
				return new SecurityIdentifier(array, 0);
			}
			finally
			{
				if (hSid.IsAllocated)
				{
					hSid.Free();
				}
			}
		}
	}
}
