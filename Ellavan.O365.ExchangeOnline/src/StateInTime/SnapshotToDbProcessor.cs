/*
 * Converts Exchange Online snapshot objects into ConfRep security objects for upload. Create picks
 * a CreateObject overload by runtime type. Mailboxes, unified groups and mail folders have their
 * SDDL parsed into a RawSecurityDescriptor, with the well-known Self principal rewritten to the
 * owner SID, and the access manager turns the result into security entries. For mailboxes, send-as
 * and send-on-behalf entries from the send manager are appended as ACEs to the stored SDDL and
 * also merged into the security value. Principals lacking a SID get a random one, cached by GUID
 * in generatedSids for the processor's lifetime.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using Ellavan.ADA.ActiveDirectory.Services;
using Ellavan.ADA.ExchangeServer;
using Ellavan.Common.Services;
using Ellavan.Common.StateInTimeUpload;
using Ellavan.O365.MailboxPermissions;
using Ellavan.O365.MailboxPermissions.Snapshot;

namespace Ellavan.O365.ExchangeOnline.StateInTime
{
    public class SnapshotToDbProcessor : ISnapshotToDbProcessor
    {
        #region Fields

        /// <summary>
        /// Built once in the constructor and passed to every converter call, so all objects from
        /// one processor share the same session date and zero-session flag.
        /// </summary>
        private readonly ConfRepSession session;

        /// <summary>
        /// Wraps the item string given to the constructor and is passed to every converter call
        /// alongside the session.
        /// </summary>
        private readonly ConfRepItem item;

        private readonly MailboxPermissionsManager accessManager;

        private readonly Permissions.SendPermissionsManager sendManager;

        /// <summary>
        /// Keyed by principal GUID, so a principal without a SID that shows up on several mailboxes
        /// gets the same generated SID each time within this processor.
        /// </summary>
        private readonly Dictionary<Guid, SecurityIdentifier> generatedSids = new Dictionary<Guid, SecurityIdentifier>();

        /// <summary>
        /// The one source of randomness for generated SIDs, used both for their digit groups and
        /// for their final component.
        /// </summary>
        private readonly Random random = new Random();

        #endregion

        #region Constructors

        /// <summary>
        /// The session argument becomes SessionDate, and isCurrentSession is stored as ZeroSession
        /// on the shared session record.
        /// </summary>
        public SnapshotToDbProcessor(MailboxPermissionsManager accessManager, Permissions.SendPermissionsManager sendManager, DateTime session, string item, bool isCurrentSession)
        {
            this.accessManager = accessManager;

            this.sendManager = sendManager;

            this.session = new ConfRepSession { SessionDate = session, ZeroSession = isCurrentSession };

            this.item = new ConfRepItem(item);
        }

        #endregion

        #region Methods

        #region ISnapshotToDbProcessor members

        /// <summary>
        /// The first matching type test wins, so the order of the checks decides the overload for
        /// an object that passes more than one. A null or unmatched object falls through and
        /// returns null. Any exception from an overload is traced with the object's identity and
        /// also yields null, so callers must accept null results.
        /// </summary>
        public IConfRepObject Create(PSExchangeObject obj)
        {
            try
            {
                if (obj is Mailbox x)
                {
                    return CreateObject(x);
                }

                if (obj is PSRecipient y)
                {
                    return CreateObject(y);
                }

                if (obj is PSMailbox v)
                {
                    return CreateObject(v);
                }

                if (obj is UnifiedGroup w)
                {
                    return CreateObject(w);
                }

                if (obj is PSRoleGroup r)
                {
                    return CreateObject(r);
                }

                if (obj is NotResolvedObject n)
                {
                    return CreateObject(n);
                }

                if (obj is MailFolder m)
                {
                    return CreateObject(m);
                }

                if (obj is PSSecurityPrincipal p)
                {
                    return CreateObject(p);
                }
            }
            catch (Exception e)
            {
                Trace.TraceWarning("Cannot process object '{0}'. {1}", obj.Identity, e);

                return null;
            }

            return null;
        }

        /// <summary>
        /// Always throws; this processor only produces objects through Create.
        /// </summary>
        public ICollection<HierarchicalData> CreateData(PSExchangeObject obj)
        {
            throw new NotSupportedException();
        }

        #endregion

        /// <summary>
        /// Principals are stored with an empty security value and no SDDL; only their converted
        /// identity is recorded.
        /// </summary>
        private IConfRepObject CreateObject(PSSecurityPrincipal e)
        {
            return new ConfRepSecurityObject(
                ExchangeOnlineObjectConverter.Convert(e, session, item),
                new ConfRepSecurityValue(),
                null);
        }

        /// <summary>
        /// Returns null when the folder has no SDDL, when the access manager finds no entries, or
        /// when the only entries belong to the parent mailbox itself. Self is replaced by the
        /// parent mailbox's SID before evaluation, so those ACEs count as the mailbox's own.
        /// </summary>
        private IConfRepObject CreateObject(MailFolder e)
        {
            if (e.Info.SecurityDescriptorSddl == null)
            {
                return null;
            }

            var folderRawDescriptor = new RawSecurityDescriptor(e.Info.SecurityDescriptorSddl);

            var ownerSid = e.ParentMailbox.Info.SecurityIdentifier;

            ReplaceSelfWithOwner(folderRawDescriptor, ownerSid);

            var sddl = folderRawDescriptor.GetSddlForm(AccessControlSections.All);

            var securityValue = accessManager.GetMailboxFolderPermissions(sddl);

            if (!securityValue.SecurityEntries.Any())
            {
                return null;
            }

            // Walks backwards so RemoveAt does not shift entries that are still to be visited.
            for (var i = securityValue.SecurityEntries.Count - 1; i >= 0; i--)
            {
                // Drops the parent mailbox's own entries by comparing the principal GUID with the
                // mailbox's ExchangeObjectId.
                if (securityValue.SecurityEntries[i].SecurityPrincipal.Guid == e.ParentMailbox.Info.ExchangeObjectId)
                {
                    securityValue.SecurityEntries.RemoveAt(i);
                }
            }

            if (!securityValue.SecurityEntries.Any())
            {
                return null;
            }

            // Stores the rewritten SDDL, with Self already replaced, rather than the raw folder
            // SDDL.
            return new ConfRepSecurityObject(
                ExchangeOnlineObjectConverter.Convert(e, session, item),
                securityValue,
                sddl);
        }

        private IEnumerable<IConfRepSecurityEntry> GetFolderVisibleEntries(RawSecurityDescriptor e)
        {
            var entries = new List<IConfRepSecurityEntry>();

            foreach (var keyValuePair in e.DiscretionaryAcl.ToDictionary())
            {
                IConfRepSecurityEntry securityEntry = null;

                ConfRepPermission permission = null;

                foreach (var ace in keyValuePair.Value)
                {
                    if (ace is CommonAce ca && (ca.AccessMask & 1) > 0)
                    {
                        if (securityEntry == null)
                        {
                            var principal = accessManager.ConvertTo(ca.SecurityIdentifier);

                            securityEntry = new ConfRepSecurityEntry(new List<IConfRepPermission>())
                            {
                                SecurityPrincipal = principal,
                                Type = ConfSecurityEntryType.Allowed
                            };
                        }

                        if (permission == null)
                        {
                            permission = new ConfRepPermission
                            {
                                Type = ConfRepPropertyType.Folder,
                                ObjectGuid = MailboxFolderPermissionsProcessor.FolderId
                            };
                        }

                        if (ca.AceType == AceType.AccessDenied)
                        {
                            permission.GrantedDenyMask |= int.MaxValue;
                        }
                        else
                        {
                            permission.GrantedAccessMask |= int.MaxValue;
                        }
                    }
                }

                if (securityEntry != null)
                {
                    securityEntry.Permissions.Add(permission);

                    entries.Add(securityEntry);
                }
            }

            return entries;
        }

        /// <summary>
        /// Unresolved objects are kept with an empty security value so they still appear in the
        /// snapshot.
        /// </summary>
        private IConfRepObject CreateObject(NotResolvedObject e)
        {
            return new ConfRepSecurityObject(
                ExchangeOnlineObjectConverter.Convert(e, session, item),
                new ConfRepSecurityValue(),
                null);
        }

        private IConfRepObject CreateObject(PSRoleGroup e)
        {
            return new ConfRepSecurityObject(
                ExchangeOnlineObjectConverter.Convert(e, session, item),
                new ConfRepSecurityValue(),
                null);
        }

        private IConfRepObject CreateObject(PSRecipient e)
        {
            return new ConfRepSecurityObject(
                ExchangeOnlineObjectConverter.Convert(e, session, item),
                new ConfRepSecurityValue(),
                null);
        }

        /// <summary>
        /// Permissions are evaluated only when the group's mailbox has an SDDL; otherwise an empty
        /// value is used. The SDDL passed on is read after GetMailboxSecurityValue has rewritten it
        /// on the mailbox info, so it includes the Self replacement and any send ACEs.
        /// </summary>
        private IConfRepObject CreateObject(UnifiedGroup e)
        {
            IConfRepSecurityValue securityValue = null;

            var confrepObject = ExchangeOnlineObjectConverter.Convert(e, session, item);

            IConfRepSecurityValue groupPermissions = null;

            if (!string.IsNullOrEmpty(e.Mailbox.Info.ExchangeSecurityDescriptorSddl))
            {
                var permissions = GetMailboxSecurityValue(e.Mailbox);

                groupPermissions = permissions;
            }

            securityValue = groupPermissions;

            if (securityValue == null)
            {
                securityValue = new ConfRepSecurityValue();
            }

            return new ConfRepSecurityObject(confrepObject, securityValue, e.Mailbox.Info.ExchangeSecurityDescriptorSddl);
        }

        /// <summary>
        /// A failure in permission evaluation is traced and replaced with an empty value, so the
        /// mailbox object is still produced. The SDDL is read afterwards and reflects whatever
        /// rewriting finished before the failure.
        /// </summary>
        private IConfRepObject CreateObject(Mailbox e)
        {
            var mailboxObject = ExchangeOnlineObjectConverter.Convert(e, session, item);

            IConfRepSecurityValue securityValue = null;

            try
            {
                var permissions = GetMailboxSecurityValue(e);

                securityValue = permissions;
            }
            catch (Exception ex)
            {
                securityValue = new ConfRepSecurityValue();

                Trace.TraceWarning("Cannot process object '{0}'. {1}", e.Identity, ex);
            }

            return new ConfRepSecurityObject(mailboxObject, securityValue, e.Info.ExchangeSecurityDescriptorSddl);
        }

        /// <summary>
        /// Mutates e.Info.ExchangeSecurityDescriptorSddl: first with the Self-rewritten descriptor,
        /// then again when send entries were appended. Without an SDDL it starts from
        /// SecurityDescriptor.Default() and an empty value.
        /// </summary>
        private IConfRepSecurityValue GetMailboxSecurityValue(Mailbox e)
        {
            RawSecurityDescriptor spDescriptor;

            ICollection<IConfRepSecurityEntry> sendOnBehalfEntries, sendAsEntries;

            IConfRepSecurityValue permission;

            if (!string.IsNullOrEmpty(e.Info.ExchangeSecurityDescriptorSddl))
            {
                spDescriptor = new RawSecurityDescriptor(e.Info.ExchangeSecurityDescriptorSddl);

                // For UserMailbox types, Self ACEs with the lowest mask bit set are removed. This
                // must happen before ReplaceSelfWithOwner, or those ACEs would be attributed to
                // the owner.
                if (e.Info.Type.EqualsOrdinalIgnoreCase("UserMailbox"))
                {
                    RemovePermissions(spDescriptor, WellKnownSecurityPrincipal.Self, 1);
                }

                ReplaceSelfWithOwner(spDescriptor, e.Info.SecurityIdentifier);

                var sddl = spDescriptor.GetSddlForm(AccessControlSections.All);

                permission = accessManager.GetMailboxPermissions(sddl);

                e.Info.ExchangeSecurityDescriptorSddl = sddl;
            }
            else
            {
                permission = new ConfRepSecurityValue();

                spDescriptor = SecurityDescriptor.Default();
            }

            // Empty defaults keep the Any check and the merge working when an Evaluate call throws
            // before it assigns.
            sendAsEntries = new Collection<IConfRepSecurityEntry>();

            sendOnBehalfEntries = new Collection<IConfRepSecurityEntry>();

            try
            {
                sendAsEntries = sendManager.EvaluateSendAsPermissions(e);

                foreach (var sendAsEntry in sendAsEntries)
                {
                    // Each send-as entry becomes an allow ACE at the end of the DACL. Only the
                    // first permission's granted mask is used, and a generated SID stands in when
                    // the principal has none.
                    spDescriptor.DiscretionaryAcl.InsertAce(
                        spDescriptor.DiscretionaryAcl.Count,
                        new CommonAce(
                            AceFlags.None,
                            AceQualifier.AccessAllowed,
                            sendAsEntry.Permissions.First().GrantedAccessMask,
                            sendAsEntry.SecurityPrincipal.Sid ?? GetOrCreateSid(sendAsEntry),
                            false,
                            new byte[0]));
                }
            }
            catch (Exception ex)
            {
                // Send-as failures are only traced, so send-on-behalf evaluation still runs.
                Trace.TraceWarning("Cannot process object '{0}'. {1}", e.Identity, ex);
            }

            try
            {
                sendOnBehalfEntries = sendManager.EvaluateSendOnBehalfPermissions(e);

                foreach (var sendOnBehalfEntry in sendOnBehalfEntries)
                {
                    // Appended after the send-as ACEs, using the same first-permission mask and
                    // SID fallback.
                    spDescriptor.DiscretionaryAcl.InsertAce(
                        spDescriptor.DiscretionaryAcl.Count,
                        new CommonAce(
                            AceFlags.None,
                            AceQualifier.AccessAllowed,
                            sendOnBehalfEntry.Permissions.First().GrantedAccessMask,
                            sendOnBehalfEntry.SecurityPrincipal.Sid ?? GetOrCreateSid(sendOnBehalfEntry),
                            false,
                            new byte[0]));
                }
            }
            catch (Exception ex)
            {
                Trace.TraceWarning("Cannot process object '{0}'. {1}", e.Identity, ex);
            }

            // The SDDL is rewritten only when send ACEs were added. A mailbox with no SDDL and no
            // send entries therefore keeps its empty SDDL rather than the default descriptor.
            if (sendAsEntries.Any() || sendOnBehalfEntries.Any())
            {
                e.Info.ExchangeSecurityDescriptorSddl = spDescriptor.GetSddlForm(AccessControlSections.All);
            }

            MergeSendPermissions(permission, sendAsEntries, sendOnBehalfEntries);

            return permission;
        }

        /// <summary>
        /// Iterates from the end so RemoveAce keeps unvisited indices stable. An ACE is removed
        /// when its SID matches and its mask shares any bit with mask; for example, mask 1 removes
        /// an ACE with mask 3 but keeps one with mask 2.
        /// </summary>
        private static void RemovePermissions(RawSecurityDescriptor descriptor, SecurityIdentifier sid, int mask)
        {
            for (var i = descriptor.DiscretionaryAcl.Count - 1; i >= 0; i--)
            {
                if (descriptor.DiscretionaryAcl[i] is CommonAce ace && ace.SecurityIdentifier == sid && (ace.AccessMask & mask) > 0)
                {
                    descriptor.DiscretionaryAcl.RemoveAce(i);
                }
            }
        }

        /// <summary>
        /// Each Self ACE is rebuilt at the same index with the owner SID, keeping its flags,
        /// qualifier, mask, callback flag and opaque data, so ACE order is preserved. The
        /// descriptor owner is switched too when it is Self.
        /// </summary>
        private static void ReplaceSelfWithOwner(RawSecurityDescriptor descriptor, SecurityIdentifier ownerSid)
        {
            for (var i = descriptor.DiscretionaryAcl.Count - 1; i >= 0; i--)
            {
                if (descriptor.DiscretionaryAcl[i] is CommonAce ace && ace.SecurityIdentifier == WellKnownSecurityPrincipal.Self)
                {
                    descriptor.DiscretionaryAcl.RemoveAce(i);

                    descriptor.DiscretionaryAcl.InsertAce(
                        i,
                        new CommonAce(ace.AceFlags, ace.AceQualifier, ace.AccessMask, ownerSid, ace.IsCallback, ace.GetOpaque()));
                }
            }

            if (descriptor.Owner == WellKnownSecurityPrincipal.Self)
            {
                descriptor.Owner = ownerSid;
            }
        }

        private IConfRepObject CreateObject(PSMailbox e)
        {
            return new ConfRepSecurityObject(
                ExchangeOnlineObjectConverter.Convert(e, session, item),
                new ConfRepSecurityValue(),
                e.ExchangeSecurityDescriptorSddl);
        }

        /// <summary>
        /// Only Mixed entries are indexed for merging, and ToDictionary requires their principal
        /// GUIDs to be unique. One dictionary is shared by both calls, so a principal with both
        /// send-as and send-on-behalf ends up as a single entry.
        /// </summary>
        private static void MergeSendPermissions(
            IConfRepSecurityValue securityValue,
            ICollection<IConfRepSecurityEntry> sendAsEntries,
            ICollection<IConfRepSecurityEntry> sendOnBehalfEntries)
        {
            var entryByPrincipal = securityValue.SecurityEntries
                .Where(x => x.Type == ConfSecurityEntryType.Mixed)
                .ToDictionary(x => x.SecurityPrincipal.Guid);

            MergeEntries(securityValue, sendAsEntries, entryByPrincipal);

            MergeEntries(securityValue, sendOnBehalfEntries, entryByPrincipal);
        }

        /// <summary>
        /// An existing entry ORs the incoming first permission's masks into its own first
        /// permission; for example, granted 1 merged with 4 gives 5. If the existing entry has no
        /// permissions, the incoming permission object is added as is.
        /// </summary>
        private static void MergeEntries(
            IConfRepSecurityValue securityValue,
            ICollection<IConfRepSecurityEntry> entries,
            IDictionary<Guid, IConfRepSecurityEntry> entryByPrincipal)
        {
            foreach (var entry in entries)
            {
                if (entryByPrincipal.TryGetValue(entry.SecurityPrincipal.Guid, out var existingEntry))
                {
                    if (existingEntry.Permissions.Any())
                    {
                        existingEntry.Permissions.First().GrantedAccessMask |= entry.Permissions.First().GrantedAccessMask;

                        existingEntry.Permissions.First().GrantedDenyMask |= entry.Permissions.First().GrantedDenyMask;
                    }
                    else
                    {
                        existingEntry.Permissions.Add(entry.Permissions.First());
                    }
                }
                else
                {
                    // New entries are added as the same object and indexed, so a later merge for
                    // the same principal updates this instance.
                    securityValue.SecurityEntries.Add(entry);

                    entryByPrincipal.Add(entry.SecurityPrincipal.Guid, entry);
                }
            }
        }

        /// <summary>
        /// Builds a SID string with prefix S-1-5-21, three random nine-digit groups and a final
        /// value from Next(1000, 9999), which lies in 1000–9998. It then returns the SID's binary
        /// form. Nine digits, up to 999,999,999, always fit a 32-bit subauthority.
        /// </summary>
        private byte[] GenerateSidBinary()
        {
#pragma warning disable S1075 // URIs should not be hardcoded
            var sid = new SecurityIdentifier(string.Format(
#pragma warning restore S1075 // URIs should not be hardcoded
                @"S-1-5-21-{0}-{1}-{2}-{3}",
                this.GenerateDigits(9),
                this.GenerateDigits(9),
                this.GenerateDigits(9),
                random.Next(1000, 9999)));

            var buffer = new byte[sid.BinaryLength];

            sid.GetBinaryForm(buffer, 0);

            return buffer;
        }

        /// <summary>
        /// Appends count independent random digits from 0 to 9, so leading zeros can occur; count 3
        /// might give "071".
        /// </summary>
        private string GenerateDigits(int count)
        {
            var builder = new StringBuilder();

            for (var i = 0; i < count; i++)
            {
                builder.Append(random.Next(10).ToString());
            }

            return builder.ToString();
        }

        /// <summary>
        /// Returns the principal's own SID when present; otherwise it reuses or creates a generated
        /// SID for that GUID. Both callers reach it only when Sid is null.
        /// </summary>
        private SecurityIdentifier GetOrCreateSid(IConfRepSecurityEntry e)
        {
            var sid = e.SecurityPrincipal.Sid;

            if (sid == null)
            {
                if (!generatedSids.TryGetValue(e.SecurityPrincipal.Guid, out sid))
                {
                    sid = new SecurityIdentifier(this.GenerateSidBinary(), 0);

                    generatedSids.Add(e.SecurityPrincipal.Guid, sid);
                }
            }

            return sid;
        }

        #endregion
    }
}
