/*
 * Turns a mailbox's Send As recipient permissions and its Send On Behalf principals into security
 * entries. Each entry carries one permission whose access or deny mask uses bit 16 for Send As or
 * bit 32 for Send On Behalf. Both methods resolve each trustee against the shared snapshot in a
 * fixed order, with mailboxes first and unmapped principals last, and a trustee that no lookup
 * finds yields no entry. For Send As, entries are indexed by principal GUID, so repeated grants
 * for one principal are OR-merged into one permission by AddPermission. Send On Behalf adds one
 * entry per resolved trustee without merging, and expands security-and-distribution group chains
 * into their effective members.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Ellavan.ADA.ActiveDirectory.Services;
using Ellavan.ADA.ExchangeServer;
using Ellavan.Common.Services;
using Ellavan.Common.StateInTimeUpload;
using Ellavan.O365.MailboxPermissions;
using Ellavan.O365.MailboxPermissions.Snapshot;

namespace Ellavan.O365.ExchangeOnline.StateInTime.Permissions
{
	public class SendPermissionsManager
	{
		/// <summary>
		/// Distinct mask bits (0x10 and 0x20), so Send As and Send On Behalf never overlap in a
		/// mask.
		/// </summary>
		internal const int SendAs = 16;
		internal const int SendOnBehalf = 32;
		/// <summary>
		/// Source for every trustee lookup in both evaluation methods; it is set once in the
		/// constructor.
		/// </summary>
		private IExchangeOnlineSnapshot _snapshot;

		public SendPermissionsManager(IExchangeOnlineSnapshot snapshot)
		{
			_snapshot = snapshot;
		}

		/// <summary>
		/// Entries are returned in first-seen order: result holds them, and flatResult indexes the
		/// same objects by principal GUID so that a later grant for that principal updates the
		/// existing entry instead of adding another.
		/// </summary>
		public ICollection<IConfRepSecurityEntry> EvaluateSendAsPermissions(Mailbox mailbox)
		{
			Collection<IConfRepSecurityEntry> result = new Collection<IConfRepSecurityEntry>();

			Dictionary<Guid, ConfRepSecurityEntry> flatResult = new Dictionary<Guid, ConfRepSecurityEntry>();

			foreach (PSRecipientPermission sendAsRecipientPermission in mailbox.SendAs)
			{
				// Only records whose AccessRights equal "send as" (ordinal, case-insensitive)
				// count; all other rights are skipped.
				if (!sendAsRecipientPermission.AccessRights.EqualsOrdinalIgnoreCase("send as"))
				{
					continue;
				}
				// An access control type that is neither Allow nor Deny leaves both masks at 0,
				// but the trustee still gets an entry with a zero permission.
				int grantedAccessMask = sendAsRecipientPermission.AccessControlType.EqualsOrdinalIgnoreCase("Allow") ? SendAs : 0;
				int grantedDenyMask = sendAsRecipientPermission.AccessControlType.EqualsOrdinalIgnoreCase("Deny") ? SendAs : 0;

				Mailbox user = null;
				// The trustee is tried as a user principal name first, then as an identity; a
				// mailbox match ends this record through continue, so a mailbox never falls
				// through to the group or principal lookups.
				user = this._snapshot.Mailboxes.FindByUserPrincipalName(sendAsRecipientPermission.Trustee);
				if (user == null)
				{
					user = this._snapshot.Mailboxes.FindByIdentity(sendAsRecipientPermission.Trustee);
				}

				if (user != null)
				{
					if (!flatResult.TryGetValue(user.Guid, out var e))
					{
						var entry = new ConfRepSecurityEntry();
						entry.SecurityPrincipal.Guid = user.Guid;
						entry.SecurityPrincipal.Sid = user.Info.SecurityIdentifier;
						entry.SecurityPrincipal.ObjectType = user.Info.Type;
						entry.Type = ConfSecurityEntryType.Permission;
						// e is assigned here so that AddPermission below works the same on a new
						// entry as on one already found in flatResult.
						result.Add(e = entry);
						flatResult.Add(user.Guid, e);
					}
					AddPermission(e, grantedAccessMask, grantedDenyMask);
					continue;
				}

				Subject group = this._snapshot.GroupSubjects.FindByIdentity(sendAsRecipientPermission.Trustee);
				if (group != null
				    || this._snapshot.GroupSubjects.TryGetFirstByUserPrincipalName(sendAsRecipientPermission.Trustee, out group))
				{
					// For a group already seen, a later Allow or Deny for the same group is merged
					// into its masks.
					if (!flatResult.TryGetValue(group.ExchangeObjectId, out var e))
					{
						// A group in the membership snapshot is reduced by
						// MembershipManager.RemoveDistribution; when that returns null, no entry
						// is created or cached, so a later record for the same group runs this
						// check again.
						SecurityGroup securityGroup = this._snapshot.MembershipSnapshot.FindByGuid(group.ExchangeObjectId);
						if (securityGroup != null)
						{
							var distributionGroup = MembershipManager.RemoveDistribution(securityGroup.Info);
							if (distributionGroup != null)
							{
								e = new ConfRepSecurityEntry() { SecurityPrincipal = distributionGroup, Type = ConfSecurityEntryType.Permission };
								AddPermission(e, grantedAccessMask, grantedDenyMask);
								result.Add(e);
							}
						}
						else
						{
							// A group missing from the membership snapshot is built from its
							// subject; an empty SID string becomes a null Sid instead of being
							// parsed.
							e = new ConfRepSecurityEntry()
							{
								SecurityPrincipal =
								{
									Guid = group.ExchangeObjectId,
									Sid = string.IsNullOrEmpty(group.Sid) ? null : new System.Security.Principal.SecurityIdentifier(group.Sid),
									ObjectType = group.ObjectType
								},
								Type = ConfSecurityEntryType.Permission
							};
							AddPermission(e, grantedAccessMask, grantedDenyMask);
							result.Add(e);
						}
						// e is null here only when RemoveDistribution returned null, and null must
						// not be cached in flatResult.
						if (e != null)
						{
							flatResult.Add(group.ExchangeObjectId, e);
						}
					}
					else
					{
						AddPermission(e, grantedAccessMask, grantedDenyMask);
					}
				}
				else
				{
					// Security principals are tried by friendly name, then identity, then user
					// principal name, stopping at the first match.
					if (!this._snapshot.SecurityPrincipals.TryFindByUserFriendlyName(sendAsRecipientPermission.Trustee, out var sp))
					{
						sp = this._snapshot.SecurityPrincipals.FindByIdentity(sendAsRecipientPermission.Trustee);
					}
					if (sp == null)
					{
						this._snapshot.SecurityPrincipals.TryFindByUserPrincipalName(sendAsRecipientPermission.Trustee, out sp);
					}
					if (sp != null)
					{
						// The Self principal is recorded against the mailbox itself under
						// mailbox.Guid, so it merges with any other grant that is keyed by that
						// GUID.
						if (sp.SecurityIdentifier == WellKnownSecurityPrincipal.Self)
						{
							if (!flatResult.TryGetValue(mailbox.Guid, out var e))
							{
								e = new ConfRepSecurityEntry()
								{
									SecurityPrincipal =
									{
										Guid = mailbox.Guid,
										Sid = mailbox.Info.SecurityIdentifier,
										ObjectType = mailbox.Info.Type
									},
									Type = ConfSecurityEntryType.Permission
								};
								result.Add(e);
								flatResult.Add(mailbox.Guid, e);
							}
							AddPermission(e, grantedAccessMask, grantedDenyMask);
						}
						else
						{
							if (!flatResult.TryGetValue(sp.ExchangeObjectId, out var e))
							{
								e = new ConfRepSecurityEntry()
								{
									SecurityPrincipal =
									{
										Guid = sp.ExchangeObjectId,
										Sid = sp.SecurityIdentifier,
										Name = sp.Name,
										DistinguishedName = sp.DistinguishedName
									},
									Type = ConfSecurityEntryType.Permission
								};
								result.Add(e);
								flatResult.Add(sp.ExchangeObjectId, e);
							}
							AddPermission(e, grantedAccessMask, grantedDenyMask);
						}
					}
					else
					{
						// As the last resort the trustee is matched among unmapped principals,
						// whose entries carry only a GUID and a name; if this also fails, the
						// record is dropped.
						var notResolvedSubj = this._snapshot.UnmappedPrincipals.FindByIdentity(sendAsRecipientPermission.Trustee);
						if (notResolvedSubj != null)
						{
							if (!flatResult.TryGetValue(notResolvedSubj.Id, out var e))
							{
								e = new ConfRepSecurityEntry()
								{
									SecurityPrincipal =
									{
										Guid = notResolvedSubj.Id,
										Name = notResolvedSubj.Name
									},
									Type = ConfSecurityEntryType.Permission
								};
								result.Add(e);
								flatResult.Add(notResolvedSubj.Id, e);
							}
							AddPermission(e, grantedAccessMask, grantedDenyMask);
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Keeps every entry to a single permission: the first call creates it, and later calls OR
		/// their masks into that first permission. Example: an Allow and then a Deny for one
		/// trustee give access mask 16 and deny mask 16.
		/// </summary>
		private static void AddPermission(IConfRepSecurityEntry e, int grantedAccessMask, int grantedDenyMask)
		{
			if (!e.Permissions.Any())
			{
				e.Permissions.Add(new ConfRepPermission()
				{
					GrantedAccessMask = grantedAccessMask,
					GrantedDenyMask = grantedDenyMask,
					Name = string.Empty,
					Type = ConfRepPropertyType.Permission
				});
			}
			else
			{
				e.Permissions.First().GrantedAccessMask |= grantedAccessMask;
				e.Permissions.First().GrantedDenyMask |= grantedDenyMask;
			}
		}

		/// <summary>
		/// Unlike Send As, entries here are not merged, so a trustee listed twice or reached
		/// through several groups yields several entries.
		/// </summary>
		public ICollection<IConfRepSecurityEntry> EvaluateSendOnBehalfPermissions(Mailbox mailbox)
		{
			Collection<IConfRepSecurityEntry> result = new Collection<IConfRepSecurityEntry>();
			foreach (SecurityPrincipal trustee in mailbox.Info.SendOnBehalfPrincipals)
			{
				// Trustees without a SID are skipped, because the SID drives the mailbox lookup
				// and the unmapped-principal fallback.
				if (trustee.Sid == null)
				{
					continue;
				}
				Mailbox trusteeMailbox = this._snapshot.Mailboxes.FindBySid(trustee.Sid.Value);
				if (trusteeMailbox != null)
				{
					IConfRepSecurityEntry trusteeAccessRight = CreateConfRepSecurityEntry(trusteeMailbox.Guid, trusteeMailbox.Info.SecurityIdentifier, trusteeMailbox.Info.Type, SendOnBehalf);
					result.Add(trusteeAccessRight);
				}
				else
				{
					Subject trusteeSubj;
					// A non-mailbox trustee is looked up as a group subject by its GUID used as
					// the Exchange object id.
					if (this._snapshot.GroupSubjects.TryGetFirstByExchangeObjectId(trustee.Guid, out trusteeSubj))
					{
						SecurityGroup securityGroup = this._snapshot.MembershipSnapshot.FindByGuid(trusteeSubj.ExchangeObjectId);
						// For a security-and-distribution chain, each effective member gets its
						// own entry, and then the group itself is added through a clone whose
						// member list is cleared.
						if (securityGroup != null && MembershipManager.IsSecurityAndDistributionGroupChain(securityGroup.Info))
						{
							var members = MembershipManager.GetEffectiveMembers(securityGroup.Info);
							foreach (var member in members)
							{
								var memberAccessRight = CreateConfRepSecurityEntry(member, SendOnBehalf);
								result.Add(memberAccessRight);
							}

							var clonedGroup = securityGroup.Info.CloneGroup();
							clonedGroup.Members.Clear();

							var trusteeAccessRight = CreateConfRepSecurityEntry(clonedGroup, SendOnBehalf);
							result.Add(trusteeAccessRight);
						}
						else if (securityGroup != null)
						{
							var trusteeAccessRight = CreateConfRepSecurityEntry(securityGroup.Info, SendOnBehalf);
							result.Add(trusteeAccessRight);
						}
						else
						{
							var trusteeAclEntry = CreateConfRepSecurityEntry(trusteeSubj.ExchangeObjectId, string.IsNullOrEmpty(trusteeSubj.Sid) ? null : new System.Security.Principal.SecurityIdentifier(trusteeSubj.Sid), trusteeSubj.ObjectType, SendOnBehalf);
							result.Add(trusteeAclEntry);
						}
					}
					else
					{
						// Non-group trustees are then tried as security principals by object id,
						// then as unified groups, then by SID among unmapped principals, whose
						// entries get the object type "notResolved".
						if (this._snapshot.SecurityPrincipals.FindByObjectId(trustee.Guid, out PSSecurityPrincipal securityPrincipal))
						{
							IConfRepSecurityEntry trusteeAccessRight = CreateConfRepSecurityEntry(securityPrincipal.ExchangeObjectId, securityPrincipal.SecurityIdentifier, securityPrincipal.RecipientTypeDetails, SendOnBehalf);
							result.Add(trusteeAccessRight);
						}
						else
						{
							var unifiedGroup = this._snapshot.UnifiedGroups.FindByIdentity(trustee.Guid);
							if (unifiedGroup?.Group != null)
							{
								IConfRepSecurityEntry trusteeAccessRight = CreateConfRepSecurityEntry(unifiedGroup.ToGroup(), SendOnBehalf);
								result.Add(trusteeAccessRight);
							}
							else
							{
								var trusteeNotResolved = this._snapshot.UnmappedPrincipals.FindByIdentity(trustee.Sid.Value);
								if (trusteeNotResolved != null)
								{
									IConfRepSecurityEntry trusteeAccessRight = CreateConfRepSecurityEntry(trusteeNotResolved.Id, trustee.Sid, "notResolved", SendOnBehalf);
									result.Add(trusteeAccessRight);
								}
							}
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Builds a principal from its GUID, SID and type; the deny mask defaults to 0, and every
		/// call in this class passes only an access mask.
		/// </summary>
		private static ConfRepSecurityEntry CreateConfRepSecurityEntry(Guid guid, System.Security.Principal.SecurityIdentifier sid, string objectType, int grantedAccessMask, int grantedDenyMask = 0)
		{
			SecurityPrincipal identity = new SecurityPrincipal();
			identity.Guid = guid;
			identity.Sid = sid;
			identity.ObjectType = objectType;

			return CreateConfRepSecurityEntry(identity, grantedAccessMask, grantedDenyMask);
		}

		/// <summary>
		/// Creates an entry holding exactly one permission with an empty name, the same shape
		/// AddPermission produces on its first call.
		/// </summary>
		private static ConfRepSecurityEntry CreateConfRepSecurityEntry(SecurityPrincipal identity, int grantedAccessMask, int grantedDenyMask = 0)
		{
			ConfRepSecurityEntry result = new ConfRepSecurityEntry();
			result.SecurityPrincipal = identity;
			result.Type = ConfSecurityEntryType.Permission;

			IConfRepPermissionCollection permissionsCollection = result.Permissions;

			permissionsCollection.Add(new ConfRepPermission()
			{
				GrantedAccessMask = grantedAccessMask,
				GrantedDenyMask = grantedDenyMask,
				Name = string.Empty,
				Type = ConfRepPropertyType.Permission
			});
			return result;
		}
	}
}
