/*
 * Works out per-SID mailbox folder permissions from a security descriptor by running Authz
 * effective-access checks for each SID against filtered copies of the descriptor. GetPermissions
 * runs three evaluations concurrently: container-inherit ACEs mapped to folder rights,
 * object-inherit ACEs mapped to item rights, and an ACE-less copy evaluated for the owner alone.
 * It then merges them into Permission objects: the owner entry first, then one entry per
 * folder-rights SID carrying any item rights for that same SID, then the SIDs that have item
 * rights only. All evaluations share one resource manager and one effective access manager,
 * created in the constructor.
 */
using Ellavan.Common.EffectiveAccess;
using Ellavan.ADA.ActiveDirectory.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
namespace Ellavan.O365.ExchangeOnline.StateInTime
{
	public class MailboxFolderPermissionsProcessor : IPermissionProvider, IDisposable
	{
		private AuthzLocalResourceManager resourceManager;

		private AuthzEffectiveAccessManager effectiveAccessManager;

		/// <summary>
		/// Passed as the object-type id of every Permission built in GetPermissions.
		/// </summary>
		public static readonly Guid FolderId;

		public MailboxFolderPermissionsProcessor()
		{
			// The effective access manager wraps the same resource manager that GetEffectiveAccess
			// later uses to build per-SID client contexts, so both are needed until the last
			// query.
			resourceManager = new AuthzLocalResourceManager();
			effectiveAccessManager = new AuthzEffectiveAccessManager(resourceManager);
		}

		public Collection<Permission> GetPermissions(RawSecurityDescriptor descriptor, EffectiveAccessRequest request)
		{
			Func<RawSecurityDescriptor, EffectiveAccessRequest, IDictionary<SecurityIdentifier, MailboxFolderPermission>> before = GetContainerPermissions;
			// Item-rights view: keeps only ACEs flagged exactly ObjectInherit|InheritOnly, then
			// rewrites them to plain ObjectInherit so the access check applies them to the
			// descriptor's own object instead of skipping them as inherit-only.
			Func<RawSecurityDescriptor, EffectiveAccessRequest, IDictionary<SecurityIdentifier, MailboxFolderPermission>> foldersAndSubfolders = delegate(RawSecurityDescriptor securityDescriptor, EffectiveAccessRequest accessRequest)
			{
				RawSecurityDescriptor rawSecurityDescriptor = FilterAces(securityDescriptor, AceFlags.ObjectInherit | AceFlags.InheritOnly);
				// After FilterAces every remaining ACE carries InheritOnly, so each one is
				// rewritten; the edits touch only the copy, not the caller's descriptor.
				for (int i = rawSecurityDescriptor.DiscretionaryAcl.Count - 1; i >= 0; i--)
				{
					AceFlags aceFlags = rawSecurityDescriptor.DiscretionaryAcl[i].AceFlags;
					if ((aceFlags & AceFlags.InheritOnly) == AceFlags.InheritOnly)
					{
						rawSecurityDescriptor.DiscretionaryAcl[i].AceFlags = AceFlags.ObjectInherit;
					}
				}
				IDictionary<SecurityIdentifier, EffectiveAccessResponse> effectiveAccessBySid = GetEffectiveAccessBySid(rawSecurityDescriptor, accessRequest);
				Dictionary<SecurityIdentifier, MailboxFolderPermission> dictionary = new Dictionary<SecurityIdentifier, MailboxFolderPermission>();
				foreach (KeyValuePair<SecurityIdentifier, EffectiveAccessResponse> item in effectiveAccessBySid)
				{
					// Each response holds exactly one entry, because GetEffectiveAccess trims it
					// with TakeFirstEntry.
					int grantedAccessMask = item.Value.Entries.First().GrantedAccessMask;
					if (grantedAccessMask != 0)
					{
						MailboxFolderPermission value = new MailboxFolderPermission(item.Key, ToItemRights(grantedAccessMask), false);
						dictionary.Add(item.Key, value);
					}
				}
				return dictionary;
			};
			Func<RawSecurityDescriptor, EffectiveAccessRequest, IDictionary<SecurityIdentifier, MailboxFolderPermission>> owner = GetOwnerPermissions;
			// BeginInvoke queues each evaluation on a thread pool thread; EndInvoke blocks until
			// that call finishes and rethrows any exception it raised, so a failure in any one
			// view fails the whole call.
			IAsyncResult before2 = before.BeginInvoke(descriptor, request, null, null);
			IAsyncResult foldersAndSubfolders2 = foldersAndSubfolders.BeginInvoke(descriptor, request, null, null);
			IAsyncResult owner2 = owner.BeginInvoke(descriptor, request, null, null);
			IDictionary<SecurityIdentifier, MailboxFolderPermission> before3 = before.EndInvoke(before2);
			IDictionary<SecurityIdentifier, MailboxFolderPermission> foldersAndSubfoldersPermission = foldersAndSubfolders.EndInvoke(foldersAndSubfolders2);
			IDictionary<SecurityIdentifier, MailboxFolderPermission> ownerPermissions = owner.EndInvoke(owner2);
			Collection<Permission> source = new Collection<Permission>();
			// The owner dictionary is built from a single-SID list, so it holds at most one entry;
			// it is the only Permission added with the first flag set to true.
			if (ownerPermissions.Count > 0)
			{
				KeyValuePair<SecurityIdentifier, MailboxFolderPermission> keyValuePair = ownerPermissions.First();
				source.Add(new Permission(keyValuePair.Key, (int)keyValuePair.Value.Rights, FolderId, true, false, false));
			}
			using (IEnumerator<KeyValuePair<SecurityIdentifier, MailboxFolderPermission>> enumerator = before3.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					KeyValuePair<SecurityIdentifier, MailboxFolderPermission> current = enumerator.Current;
					// A SID present in both views yields one Permission whose rights are the
					// bitwise union, e.g. CreateItems from the folder view plus ReadItems from the
					// item view; removing it here keeps the next loop from adding it a second
					// time.
					if (foldersAndSubfoldersPermission.TryGetValue(current.Key, out MailboxFolderPermission value))
					{
						source.Add(new Permission(current.Key, (int)(current.Value.Rights | value.Rights), FolderId, false, false, false));
						foldersAndSubfoldersPermission.Remove(current.Key);
						continue;
					}
					source.Add(new Permission(current.Key, (int)current.Value.Rights, FolderId, false, false, false));
				}
			}
			// Only SIDs that have item rights but no folder rights are left at this point.
			using (IEnumerator<KeyValuePair<SecurityIdentifier, MailboxFolderPermission>> enumerator = foldersAndSubfoldersPermission.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					KeyValuePair<SecurityIdentifier, MailboxFolderPermission> current2 = enumerator.Current;
					source.Add(new Permission(current2.Key, (int)current2.Value.Rights, FolderId, false, false, false));
				}
			}
			return source;
		}

		/// <summary>
		/// Folder-rights view: evaluates only ACEs whose flags are exactly ContainerInherit, so an
		/// ACE that also carries ObjectInherit is left out of this view.
		/// </summary>
		private IDictionary<SecurityIdentifier, MailboxFolderPermission> GetContainerPermissions(RawSecurityDescriptor securityDescriptor, EffectiveAccessRequest request)
		{
			RawSecurityDescriptor descriptor = FilterAces(securityDescriptor, AceFlags.ContainerInherit);
			IDictionary<SecurityIdentifier, EffectiveAccessResponse> effectiveAccessBySid = GetEffectiveAccessBySid(descriptor, request);
			Dictionary<SecurityIdentifier, MailboxFolderPermission> dictionary = new Dictionary<SecurityIdentifier, MailboxFolderPermission>();
			using (IEnumerator<KeyValuePair<SecurityIdentifier, EffectiveAccessResponse>> enumerator = effectiveAccessBySid.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					KeyValuePair<SecurityIdentifier, EffectiveAccessResponse> current = enumerator.Current;
					int grantedAccessMask = current.Value.Entries.First().GrantedAccessMask;
					if (grantedAccessMask != 0)
					{
						MailboxFolderPermission permission = new MailboxFolderPermission(current.Key, ToFolderRights(grantedAccessMask), false);
						dictionary.Add(current.Key, permission);
					}
				}
			}
			return dictionary;
		}

		/// <summary>
		/// Returns an empty dictionary when the descriptor has no owner. Otherwise the owner is
		/// checked against a copy with no ACEs and no group, so any granted access can come only
		/// from ownership itself; it is mapped to item rights with the owner flag set.
		/// </summary>
		private IDictionary<SecurityIdentifier, MailboxFolderPermission> GetOwnerPermissions(RawSecurityDescriptor securityDescriptor, EffectiveAccessRequest request)
		{
			Dictionary<SecurityIdentifier, MailboxFolderPermission> dictionary = new Dictionary<SecurityIdentifier, MailboxFolderPermission>();
			if (securityDescriptor.Owner != null)
			{
				RawSecurityDescriptor subject = CreateOwnerOnlyDescriptor(securityDescriptor);
				IDictionary<SecurityIdentifier, EffectiveAccessResponse> effectiveAccessBySid = GetEffectiveAccessBySid(subject, request, new List<SecurityIdentifier>
				{
					subject.Owner
				});
				using (IEnumerator<KeyValuePair<SecurityIdentifier, EffectiveAccessResponse>> enumerator = effectiveAccessBySid.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						KeyValuePair<SecurityIdentifier, EffectiveAccessResponse> current = enumerator.Current;
						ObjectTypeEffectiveAccess objectTypeEffectiveAccess = current.Value.Entries.First();
						if (objectTypeEffectiveAccess.GrantedAccessMask != 0)
						{
							objectTypeEffectiveAccess = current.Value.Entries.First();
							MailboxFolderPermission mailboxFolderPermission = new MailboxFolderPermission(current.Key, ToItemRights(objectTypeEffectiveAccess.GrantedAccessMask), true);
							dictionary.Add(current.Key, mailboxFolderPermission);
						}
					}
					return dictionary;
				}
			}
			return dictionary;
		}

		/// <summary>
		/// Returns a copy, made by round-tripping through SDDL, that keeps only ACEs whose flags
		/// equal flags exactly; partial matches are removed as well. Iterating from the end keeps
		/// the indices of unvisited ACEs stable as others are removed.
		/// </summary>
		private static RawSecurityDescriptor FilterAces(RawSecurityDescriptor securityDescriptor, AceFlags flags)
		{
			RawSecurityDescriptor rawSecurityDescriptor = new RawSecurityDescriptor(securityDescriptor.GetSddlForm(AccessControlSections.All));
			for (int aceIndex = rawSecurityDescriptor.DiscretionaryAcl.Count - 1; aceIndex >= 0; aceIndex--)
			{
				AceFlags aceFlags = rawSecurityDescriptor.DiscretionaryAcl[aceIndex].AceFlags;
				if (aceFlags != flags)
				{
					rawSecurityDescriptor.DiscretionaryAcl.RemoveAce(aceIndex);
				}
			}
			return rawSecurityDescriptor;
		}

		/// <summary>
		/// Evaluates each SID that UniqueSids returns for the descriptor's DACL, so only principals
		/// named in the surviving ACEs are considered.
		/// </summary>
		private IDictionary<SecurityIdentifier, EffectiveAccessResponse> GetEffectiveAccessBySid(RawSecurityDescriptor securityDescriptor, EffectiveAccessRequest request)
		{
			ICollection<SecurityIdentifier> sids = securityDescriptor.DiscretionaryAcl.UniqueSids();
			return GetEffectiveAccessBySid(securityDescriptor, request, sids);
		}

		/// <summary>
		/// Same SDDL copy as FilterAces, but the group is cleared and every ACE is removed, leaving
		/// only the owner.
		/// </summary>
		private static RawSecurityDescriptor CreateOwnerOnlyDescriptor(RawSecurityDescriptor securityDescriptor)
		{
			RawSecurityDescriptor rawSecurityDescriptor = new RawSecurityDescriptor(securityDescriptor.GetSddlForm(AccessControlSections.All));
			rawSecurityDescriptor.Group = null;
			for (int aceIndex = rawSecurityDescriptor.DiscretionaryAcl.Count - 1; aceIndex >= 0; aceIndex--)
			{
				rawSecurityDescriptor.DiscretionaryAcl.RemoveAce(aceIndex);
			}
			return rawSecurityDescriptor;
		}

		/// <summary>
		/// Builds a client context from the SID alone under the shared resource manager, and
		/// disposes it once the response has been obtained.
		/// </summary>
		private EffectiveAccessResponse GetEffectiveAccess(SecurityIdentifier sid, RawSecurityDescriptor securityDescriptor, EffectiveAccessRequest request)
		{
			EffectiveAccessResponse effectiveAccess;
			using (AuthzUserClientContext authzContext = new AuthzUserClientContext(resourceManager, sid, false))
			{
				EffectiveAccessResponse effectiveAccess2 = GetEffectiveAccess(authzContext, securityDescriptor, request);
				effectiveAccess = effectiveAccess2;
			}
			return effectiveAccess;
		}

		private EffectiveAccessResponse GetEffectiveAccess(AuthzClientContext context, RawSecurityDescriptor securityDescriptor, EffectiveAccessRequest request)
		{
			// Only the first Root-level entry of the caller's request is sent, so each response
			// describes the root object type alone.
			ObjectType firstOrDefault = request.Entries.FirstOrDefault((ObjectType entry) => entry.Level == ObjectTypeLevel.Root);
			EffectiveAccessRequest effectiveAccessRequest = new EffectiveAccessRequest();
			effectiveAccessRequest.Entries.Add(firstOrDefault);
			EffectiveAccessResponse effectiveAccessResponse = TakeFirstEntry(effectiveAccessManager.GetEffectiveAccess(context, securityDescriptor, effectiveAccessRequest));
			return effectiveAccessResponse;
		}

		/// <summary>
		/// Keeps just the first entry of the response; First throws InvalidOperationException if
		/// the response has no entries.
		/// </summary>
		private static EffectiveAccessResponse TakeFirstEntry(EffectiveAccessResponse response)
		{
			EffectiveAccessResponse effectiveAccessResponse = new EffectiveAccessResponse();
			effectiveAccessResponse.Entries.Add(response.Entries.First());
			return effectiveAccessResponse;
		}

		/// <summary>
		/// SIDs with no positive granted mask are skipped, so callers only see principals that were
		/// granted something. Dictionary.Add throws on a repeated SID, so sids must be distinct.
		/// </summary>
		private IDictionary<SecurityIdentifier, EffectiveAccessResponse> GetEffectiveAccessBySid(RawSecurityDescriptor securityDescriptor, EffectiveAccessRequest request, IEnumerable<SecurityIdentifier> sids)
		{
			Dictionary<SecurityIdentifier, EffectiveAccessResponse> dictionary = new Dictionary<SecurityIdentifier, EffectiveAccessResponse>();
			foreach (SecurityIdentifier sid in sids)
			{
				EffectiveAccessResponse before = GetEffectiveAccess(sid, securityDescriptor, request);
				if (!HasGrantedAccess(before))
				{
					continue;
				}
				dictionary.Add(sid, before);
			}
			return dictionary;
		}

		/// <summary>
		/// Each check needs every bit of its constant. The else branches make the broader right
		/// win: a mask with both 65536 and 1024 yields DeleteAllItems only, and a mask holding all
		/// of 1966870 yields EditAllItems without EditOwnedItems. A mask with bit 512 but only part
		/// of 1966870 yields EditOwnedItems.
		/// </summary>
		private static MailboxFolderMemberRights ToItemRights(int accessMask)
		{
			MailboxFolderMemberRights mailboxFolderMemberRights = MailboxFolderMemberRights.None;
			if ((accessMask & 65536) == 65536)
			{
				mailboxFolderMemberRights |= MailboxFolderMemberRights.DeleteAllItems;
			}
			else if ((accessMask & 1024) == 1024)
			{
				mailboxFolderMemberRights |= MailboxFolderMemberRights.DeleteOwnedItems;
			}
			if ((accessMask & 1966870) == 1966870)
			{
				mailboxFolderMemberRights |= MailboxFolderMemberRights.EditAllItems;
			}
			else if ((accessMask & 512) == 512)
			{
				mailboxFolderMemberRights |= MailboxFolderMemberRights.EditOwnedItems;
			}
			if ((accessMask & 1181865) == 1181865)
			{
				mailboxFolderMemberRights |= MailboxFolderMemberRights.ReadItems;
			}
			return mailboxFolderMemberRights;
		}

		/// <summary>
		/// Bits are tested independently, and their rights combine. For example, mask 6 passes the
		/// 2 and 4 tests and yields CreateItems|CreateSubfolders, while the 2050489 and 1181865
		/// tests fail because 6 lacks most of their bits.
		/// </summary>
		private static MailboxFolderMemberRights ToFolderRights(int accessMask)
		{
			MailboxFolderMemberRights mailboxFolderMemberRights = MailboxFolderMemberRights.None;
			if ((accessMask & 2) == 2)
			{
				mailboxFolderMemberRights |= MailboxFolderMemberRights.CreateItems;
			}
			if ((accessMask & 4) == 4)
			{
				mailboxFolderMemberRights |= MailboxFolderMemberRights.CreateSubfolders;
			}
			if ((accessMask & 32768) == 32768)
			{
				mailboxFolderMemberRights |= MailboxFolderMemberRights.FolderContact;
			}
			if ((accessMask & 2050489) == 2050489)
			{
				mailboxFolderMemberRights |= MailboxFolderMemberRights.FolderOwner;
			}
			if ((accessMask & 1181865) == 1181865)
			{
				mailboxFolderMemberRights |= MailboxFolderMemberRights.FolderVisible;
			}
			return mailboxFolderMemberRights;
		}

		/// <summary>
		/// A negative mask counts as no access, since only values above zero pass.
		/// </summary>
		private static bool HasGrantedAccess(EffectiveAccessResponse response)
		{
			return response.Entries.Any((ObjectTypeEffectiveAccess entry) => entry.GrantedAccessMask > 0);
		}

		public void Dispose()
		{
			// Releases the effective access manager created in the constructor; GetPermissions
			// depends on it, so call Dispose only after the last query.
			effectiveAccessManager?.Dispose();
		}
	}
}
