/*
 * Resolves the principals named in mailbox permissions against an Exchange Online snapshot, and
 * asks PowerShell only for what the snapshot lacks. The principals come from send-as trustees,
 * send-on-behalf entries, security descriptor SIDs and external object ids. The public methods
 * either return Action<IPowershellConnection> workers or filter a batch and return what is still
 * unknown. Each path checks Mailboxes, GroupObjects, SecurityPrincipals and UnmappedPrincipals in
 * the snapshot. It then fetches the missing principals in batches, appends them to
 * SecurityPrincipals, records leftovers in UnmappedPrincipals, and pushes group-typed entries into
 * GroupSubjects. All group subjects pass through one filter held by the instance, so its state
 * spans every worker and helper call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using System.Security;
using System.Security.Principal;
using Ellavan.ADA.ActiveDirectory.Services;
using Ellavan.ADA.ExchangeServer;
using Ellavan.ADA.ExchangeServer.CommandExecution;
using Ellavan.Auditing.Services;
using Ellavan.Common.MicrosoftGraph;
using Ellavan.Common.Powershell;
using Ellavan.Common.Services;
using Ellavan.Common.Services.Collections;
using Ellavan.Common.Services.Threading;
using Ellavan.O365.AzureAd.MsGraph;
using Ellavan.O365.MailboxPermissions.Snapshot;

namespace Ellavan.O365.MailboxPermissions
{
    public class PermissionCollectorWorkerCreator : IDisposable
    {
        private readonly IExchangeOnlineSnapshot _snapshot;
        private readonly MailboxPermissionsCollectorSettings _collectorSettings;
        /// <summary>
        /// Built with ExchangeObjectId as its key selector and shared by both GetGroupSubjects
        /// overloads. It is not readonly because Dispose sets it to null.
        /// </summary>
        private IFilter<Subject> _unique;
        private readonly object _uniqueAdd;

        #region Constructors

        public PermissionCollectorWorkerCreator(IExchangeOnlineSnapshot snapshot,
            MailboxPermissionsCollectorSettings collectorSettings)
        {
            _unique = new UniqueFilter<Subject, System.Guid>(s => s.ExchangeObjectId);
            _uniqueAdd = new object();            
            _snapshot = snapshot;
            _collectorSettings = collectorSettings;
        }

        #endregion

        #region SendAs
        /// <summary>
        /// Resolves the fixed WellKnownNames.principalNames through the SID-based command in
        /// GetSendAs and adds each returned principal to SecurityPrincipals with TryAppend.
        /// </summary>
        public void CollectWellKnown(IPowershellConnection connection)
        {
            foreach (var sendAs in GetSendAs(connection, WellKnownNames.principalNames.ToList()))
                _snapshot.SecurityPrincipals.TryAppend(sendAs);
        }

        /// <summary>
        /// Builds a worker that first gathers the send-as trustees for sendAsList and then resolves
        /// them. When sendAsCollected is false, the trustees are fetched live, and each permission
        /// is also stored in RecipientPermissions. When it is true, they are read from permissions
        /// already in the snapshot. The closure captures sendAsList, so the list is enumerated when
        /// the worker runs, not when it is created.
        /// </summary>
        public System.Action<IPowershellConnection> CreateSendAsWorker(IEnumerable<string> sendAsList,
            bool sendAsCollected)
        {
            return connection =>
            {
                // Holds one trustee string per permission, duplicates included.
                // CollectByHierarchicalMapping later folds the duplicates into its hash sets.
                var hierarchicalMapping = new List<string>();
                if (!sendAsCollected)
                {
                    // The returned ProducerConsumer does not start on its own; Run must be called
                    // so the callback can fill hierarchicalMapping before it is read below.
                    var creator = CreateUpnWorker(connection, sendAsList, hierarchicalMapping);
                    creator.Run();
                }
                else
                {
                    var creator = _snapshot.RecipientPermissions.FindAllByIdentity(sendAsList);
                    hierarchicalMapping.AddRange(creator.Select(r => r.Trustee));
                }

                CollectByHierarchicalMapping(hierarchicalMapping, connection);
            };
        }

        #endregion

        #region SendOnBehalf, Owners, Members

        /// <summary>
        /// Keeps only principals whose RecipientTypeDetails passes CheckGroupType, maps them to
        /// Subject with UserFriendlyName carried over, and passes them through the shared filter.
        /// The Where/Select chain is deferred until Filter or the caller enumerates it.
        /// </summary>
        private IEnumerable<Subject> GetGroupSubjects(IEnumerable<PSSecurityPrincipal> groups)
        {
            var query = groups
                .Where(g => PowershellMembershipResolver.CheckGroupType(g.RecipientTypeDetails))
                .Select(xv => new Subject
                {
                    ExchangeObjectId = xv.ExchangeObjectId, 
                    ObjectType = xv.RecipientTypeDetails, 
                    UserFriendlyName = xv.UserFriendlyName, 
                    Sid = xv.Sid, 
                    Name = xv.Name, 
                    UserPrincipalName = xv.UserPrincipalName
                });
            return _unique.Filter(query);
        }

        /// <summary>
        /// Worker for directory objects coming from Microsoft Graph. Ids are deduplicated and then
        /// split three ways. Mailbox ids are skipped. Ids already held as group objects become
        /// group subjects straight from the snapshot. The rest are looked up as users over
        /// PowerShell, unless they are already unmapped or already a security principal. Any id
        /// still unresolved is recorded in UnmappedPrincipals with a readable name.
        /// </summary>
        public Action<IPowershellConnection> UsersExternalObjectIdWorker(IEnumerable<MsGraphDirectoryObject> objectIds)
        {
            return connection =>
            {
                // The first occurrence of each Id wins and later duplicates are ignored. Example:
                // inputs A (id 1), B (id 1) and C (id 2) leave A and C.
                var objectIdDictionary = new Dictionary<System.Guid, MsGraphDirectoryObject>();
                foreach (var objectId in objectIds)
                {
                    if (objectIdDictionary.ContainsKey(objectId.Id))
                        continue;

                    objectIdDictionary.Add(objectId.Id, objectId);
                }

                var availableObjectIds = objectIdDictionary.Values.ToList();

                var notRetrievedIds = new List<MsGraphDirectoryObject>();
                var alreadyResolvedIds = new List<System.Guid>();
                foreach (var objectId in availableObjectIds)
                {
                    // Mailboxes are checked before GroupObjects. An id present in both is treated
                    // as a mailbox and produces no group subject.
                    if (_snapshot.Mailboxes.ContainsExternalId(objectId.Id))
                        continue;

                    if (_snapshot.GroupObjects.ContainsExternalId(objectId.Id))
                    {
                        alreadyResolvedIds.Add(objectId.Id);
                        continue;
                    }

                    notRetrievedIds.Add(objectId);
                }

                // The snapshot entries for ids already known as groups become group subjects here,
                // before any PowerShell call.
                var collectedGroups = _snapshot.GroupObjects.TryGetAllByExternalId(alreadyResolvedIds).ToList();
                _snapshot.GroupSubjects.AppendRange(GetGroupSubjects(collectedGroups));

                // if not found resolve mailbox or user
                var missedObjectIds = notRetrievedIds
                    .Where(id => _snapshot.UnmappedPrincipals.ContainsById(id.Id) == false)
                    .ToList();

                var missedRecipients = missedObjectIds
                    .Where(id => _snapshot.SecurityPrincipals.ContainsByExternalId(id.Id) == false)
                    .ToList();

                // Returning early skips the final group-subject append for looked-up users. The
                // groups found in the snapshot above were already added.
                if (missedRecipients.Any() == false)
                    return;

                // GetUsersByExternalId appends each converted principal to SecurityPrincipals as
                // results arrive, and also returns the full list.
                var recipients = GetUsersByExternalId(connection, missedRecipients.Select(m => m.Id).ToList());

                foreach (var securityPrincipal in recipients)
                    _snapshot.SecurityPrincipals.TryAppend(securityPrincipal);

                // Evaluated lazily after the lookup, so only ids the PowerShell query did not
                // return remain. The foreach below enumerates it once.
                var finalUnmappedIds = missedRecipients
                    .Where(id => _snapshot.SecurityPrincipals.ContainsByExternalId(id.Id) == false);

                foreach (var objectId in finalUnmappedIds)
                {
                    string name;
                    // Tries both key casings in this order and falls back to the Guid text.
                    // Example: Properties holding only "userPrincipalName" = x give the name x;
                    // empty Properties give the id string.
                    if (objectId.Properties.TryGetValue("UserPrincipalName", out name) == false &&
                        objectId.Properties.TryGetValue("userPrincipalName", out name) == false)
                    {
                        name = objectId.Id.ToString();
                    }

                    _snapshot.UnmappedPrincipals.TryAppend(
                        new NotResolvedObject
                        {
                            Id = objectId.Id,
                            Name = name
                        });
                }

                // Users returned by the lookup may themselves be group-typed recipients. Only
                // those passing CheckGroupType reach GroupSubjects.
                _snapshot.GroupSubjects.AppendRange(GetGroupSubjects(recipients));
            };
        }

        /// <summary>
        /// Overload for SecurityPrincipal inputs, keyed by Guid. Unlike the Graph overload, it does
        /// not consult Mailboxes or GroupObjects and appends no group subjects. It only fills
        /// SecurityPrincipals and UnmappedPrincipals.
        /// </summary>
        public System.Action<IPowershellConnection> UsersExternalObjectIdWorker(IEnumerable<SecurityPrincipal> objectIds)
        {
            return connection =>
            {
                var objectIdDictionary = new Dictionary<Guid, SecurityPrincipal>();
                foreach (var objectId in objectIds)
                {
                    if (objectIdDictionary.ContainsKey(objectId.Guid))
                        continue;

                    objectIdDictionary.Add(objectId.Guid, objectId);
                }

                var availableObjectIds = objectIdDictionary.Values.ToList();

                // Ids already recorded as unmapped are not queried again, so a failed lookup is
                // not repeated by later workers.
                var notUnmappedIds = availableObjectIds
                    .Where(id => _snapshot.UnmappedPrincipals.ContainsById(id.Guid) == false)
                    .ToList();

                var missedRecipients = notUnmappedIds
                    .Where(id => _snapshot.SecurityPrincipals.ContainsByExternalId(id.Guid) == false)
                    .ToList();

                if (missedRecipients.Any() == false)
                    return;

                var securityPrincipalGuids = missedRecipients.Select(security => security.Guid).ToList();
                foreach (var securityPrincipal in GetUsersByExternalId(connection, securityPrincipalGuids))
                    _snapshot.SecurityPrincipals.TryAppend(securityPrincipal);

                var finalUnmappedIds = missedRecipients
                    .Where(id => _snapshot.SecurityPrincipals.ContainsByExternalId(id.Guid) == false);

                foreach (var objectId in finalUnmappedIds)
                {
                    string name;
                    // Prefers the principal's own Name, then either casing of UserPrincipalName in
                    // Properties, then the Guid text.
                    if (string.IsNullOrEmpty(objectId.Name) == false)
                    {
                        name = objectId.Name;
                    }
                    else if (objectId.Properties.TryGetValue("UserPrincipalName", out name) == false &&
                             objectId.Properties.TryGetValue("userPrincipalName", out name) == false)
                    {
                        name = objectId.Guid.ToString();
                    }

                    _snapshot.UnmappedPrincipals.TryAppend(
                        new NotResolvedObject
                        {
                            Id = objectId.Guid,
                            Name = name
                        });
                }
            };
        }

        /// <summary>
        /// Worker that resolves SIDs. The resolver is given SecurityPrincipals and the configured
        /// batch size, and ResolveMissing returns the principals it fetched. These are appended,
        /// and then every input SID still absent is recorded as unmapped.
        /// </summary>
        public Action<IPowershellConnection> CreateSidWorker(IEnumerable<SecurityIdentifier> sids)
        {
            return connection =>
            {
                var resolver = new BatchSecurityPrincipalResolver(_snapshot.SecurityPrincipals,
                    (int)_collectorSettings.GetSecurityPrincipalBatchSize);
                var groups = resolver.ResolveMissing(connection, sids);
                foreach (var securityPrincipal in groups)
                    _snapshot.SecurityPrincipals.TryAppend(securityPrincipal);

                // sids is enumerated again here, so callers should pass a sequence that can be
                // enumerated more than once, such as a list.
                var unmapped = sids.Where(id => _snapshot.SecurityPrincipals.ContainsSecurityIdentifier(id) == false);
                foreach (var sid in unmapped)
                    _snapshot.UnmappedPrincipals.TryAppend(new NotResolvedObject()
                        {Id = System.Guid.NewGuid(), Name = sid.Value});
                _snapshot.GroupSubjects.AppendRange(GetGroupSubjects(groups));
            };
        }

        /// <summary>
        /// Keeps the first PSMailbox per ExchangeObjectId, so a group found both by name and by SID
        /// is collected once. Null or empty items return immediately.
        /// </summary>
        private static void AddIfNotExists(IDictionary<Guid, PSMailbox> dict, IEnumerable<PSMailbox> items)
        {
            if (items == null || items.Any() == false)
                return;

            foreach (var item in items)
            {
                if (dict.ContainsKey(item.ExchangeObjectId))
                    continue;

                dict.Add(item.ExchangeObjectId, item);
            }
        }

        /// <summary>
        /// Takes the SIDs from the batch's mailbox security descriptors and returns only those
        /// FetchGroups could not account for from the snapshot.
        /// </summary>
        public IEnumerable<SecurityIdentifier> GetSidsFormMbxSecurityDescriptors(IEnumerable<PSMailbox> batch)
        {
            var identities = PermissionPrincipalsBatchCreator.GetSidsFormMbxSecurityDescriptors(batch).Values;
            return FetchGroups(identities);
        }

        public IEnumerable<SecurityIdentifier> GetSidsFormFolderSecurityDescriptors(IEnumerable<MailboxFolder> batch)
        {
            // Passes the folder trees with Childs as the child selector, so the descriptors come
            // from the folders produced by TreeToEnumerableConverter rather than only the
            // top-level batch.
            var identities =
                PermissionPrincipalsBatchCreator
                    .GetSidsFormFolderSecurityDescriptors(
                        TreeToEnumerableConverter<MailboxFolder>.Convert(batch, folder => folder.Childs)).Values.ToList();

            return FetchGroups(identities);
        }

        /// <summary>
        /// Sorts each SID. It is skipped if it belongs to a known mailbox or security principal. It
        /// becomes a group subject if GroupObjects has entries for it. Otherwise it is returned for
        /// later resolution. Example: SIDs S1 (a mailbox), S2 (a group object) and S3 (unknown) add
        /// S2's groups to GroupSubjects and return [S3].
        /// </summary>
        private IEnumerable<SecurityIdentifier> FetchGroups(IEnumerable<SecurityIdentifier> identities)
        {
            var result = new List<SecurityIdentifier>();
            var subjectForCollection = new Dictionary<Guid, PSMailbox>();

            foreach (var identity in identities)
            {
                if (_snapshot.Mailboxes.ContainsSid(identity.Value))
                    continue;

                if (_snapshot.SecurityPrincipals.ContainsSecurityIdentifier(identity))
                    continue;

                if (_snapshot.GroupObjects.TryGetAllBySid(identity.Value, out var objects))
                    AddIfNotExists(subjectForCollection, objects);
                else
                    result.Add(identity);
            }

            // Group subjects are appended once for the whole batch, after the dictionary has
            // merged duplicates across SIDs.
            _snapshot.GroupSubjects.AppendRange(GetGroupSubjects(subjectForCollection.Values));
            return result;
        }

        /// <summary>
        /// Filters send-on-behalf entries against the snapshot in this order: mailbox name, mailbox
        /// SID, known principal SID, unified group display name, unified group name, unified group
        /// SID. A surviving entry becomes group subjects only when GroupObjects matches it both by
        /// identity and by SID. Otherwise it is returned unresolved.
        /// </summary>
        public IEnumerable<SecurityPrincipal> GetSendOnBehalf(IEnumerable<PSMailbox> batch)
        {
            var result = new List<SecurityPrincipal>();
            var identities = PermissionPrincipalsBatchCreator.GetSendOnBehalf(batch).Values.ToList();

            var subjectForCollection = new Dictionary<Guid, PSMailbox>();
            foreach (var securityPrincipal in identities)
            {
                if (_snapshot.Mailboxes.Contains(securityPrincipal.Name))
                    continue;

                if (_snapshot.Mailboxes.ContainsSid(securityPrincipal.Sid.Value))
                    continue;

                if (_snapshot.SecurityPrincipals.ContainsSecurityIdentifier(securityPrincipal.Sid))
                    continue;

                if (_snapshot.UnifiedGroups.ContainsDispName(securityPrincipal.Name))
                    continue;

                if (_snapshot.UnifiedGroups.Contains(securityPrincipal.Name))
                    continue;

                if (_snapshot.UnifiedGroups.ContainsSid(securityPrincipal.Sid.Value))
                    continue;

                var byName = _snapshot.GroupObjects.TryGetAllByIdentity(securityPrincipal.Name, out var groups);
                // Both lookups always run, so groupsBySid is filled even when the name lookup
                // fails.
                var bySid = _snapshot.GroupObjects.TryGetAllBySid(securityPrincipal.Sid.Value, out var groupsBySid);

                // Both lookups must succeed. Example: a name hit with a SID miss skips this block
                // and the entry is added to result.
                if (byName && bySid)
                {
                    AddIfNotExists(subjectForCollection, groups);
                    AddIfNotExists(subjectForCollection, groupsBySid);
                    continue;
                }

                result.Add(securityPrincipal);
            }

            _snapshot.GroupSubjects.AppendRange(GetGroupSubjects(subjectForCollection.Values));

            return result;
        }

        /// <summary>
        /// Overload for PSMailbox groups. It reads the type from Type, leaves UserFriendlyName
        /// empty and copies PrimarySmtpAddress into UserPrincipalName. It shares the same filter as
        /// the PSSecurityPrincipal overload.
        /// </summary>
        private IEnumerable<Subject> GetGroupSubjects(IEnumerable<PSMailbox> groups)
        {
            var query = groups
                .Where(g => PowershellMembershipResolver.CheckGroupType(g.Type))
                .Select(xv => new Subject
                {
                    ExchangeObjectId = xv.ExchangeObjectId, 
                    ObjectType = xv.Type, 
                    UserFriendlyName = string.Empty, 
                    Sid = xv.Sid, 
                    Name = xv.Name, 
                    UserPrincipalName = xv.PrimarySmtpAddress
                });
            return _unique.Filter(query);
        }

        /// <summary>
        /// Get Names that missing from snapshot
        /// </summary>
        /// <typeparam name="TResults">Principal or RecipientPermissions</typeparam>
        /// <param name="expected">Collected sendAs</param>
        /// <param name="results">Snapshot that should contain sendAs Name</param>
        /// <param name="getter">Delegate that return name in snapshot results</param>
        private static IEnumerable<string> GetMissedNames<TResults>(IEnumerable<string> expected,
            IEnumerable<TResults> results, System.Func<TResults, string> getter)
        {
            // Compares each expected name against getter over all results, using an ordinal
            // case-insensitive match. The cost is expected times results comparisons, and results
            // is enumerated once per expected name. Example: expected [A, b] and results giving
            // [B] return [A].
            string name = null;
            var missed = new List<string>();
            foreach (var sign in expected)
            {
                name = sign;
                var found = false;
                foreach (var resolved in results)
                {
                    if (string.Equals(name, getter(resolved), System.StringComparison.OrdinalIgnoreCase))
                    {
                        found = true;
                        break;
                    }
                }

                if (found == false)
                    missed.Add(name);
            }

            return missed;
        }

        /// <summary>
        /// Sorts the trustee strings into three groups. Distinguished names go to
        /// ResolveAndCollectMissedIdentities, object-id strings go straight to UnmappedPrincipals
        /// without a lookup, and the rest go to ResolveAndCollectMissedSendAs.
        /// </summary>
        private void CollectByHierarchicalMapping(IEnumerable<string> hierarchicalMapping,
            IPowershellConnection connection)
        {
            // The hash sets use the default case-sensitive string comparer, so values that differ
            // only in case are both kept.
            var missedSecurityPrincipals = new HashSet<string>();
            var missedUnmapped = new HashSet<string>();
            var missedGuids = new HashSet<string>();

            // Entries are checked in this order: already a principal, then object id pattern, then
            // distinguished name pattern, then anything else. Each entry lands in exactly one set.
            foreach (var sendAs in hierarchicalMapping)
            {
                if (_snapshot.SecurityPrincipals.Contains(sendAs))
                    continue;

                if (RegexPatterns.ValidObjectId.IsMatch(sendAs))
                {
                    missedGuids.Add(sendAs);
                    continue;
                }

                if (RegexPatterns.ValidDistinguishedName.IsMatch(sendAs))
                {
                    missedSecurityPrincipals.Add(sendAs);
                    continue;
                }

                missedUnmapped.Add(sendAs);
            }

            // The distinguished-name lookups run first and append to SecurityPrincipals before the
            // name-based resolver below is built from it.
            if (missedSecurityPrincipals.Count > 0)
                ResolveAndCollectMissedIdentities(missedSecurityPrincipals, connection);

            if (missedUnmapped.Count > 0)
                ResolveAndCollectMissedSendAs(missedUnmapped, connection);

            if (missedGuids.Count > 0)
            {
                foreach (var guid in missedGuids)
                {
                    // Checked by the id string, because the stored record gets a new Guid and
                    // keeps that string only as its Name.
                    if (_snapshot.UnmappedPrincipals.Contains(guid))
                        continue;

                    _snapshot.UnmappedPrincipals.TryAppend(new NotResolvedObject
                    {
                        Id = System.Guid.NewGuid(),
                        Name = guid
                    });
                }
            }
        }

        /// <summary>
        /// Resolve identities that conform the Distinguished name format that are contained in _missedSecurityPrincipals
        /// </summary>
        private void ResolveAndCollectMissedIdentities(IEnumerable<string> missedGuids,
            IPowershellConnection connection)
        {
            // if not resolved - resolve as users 
            var missedSaLookupIds = new List<string>();
            var knownGroupIds = new List<string>();

            // Distinguished names are matched with ContainsUpn. A mailbox match is dropped, a
            // group-object match is collected from the snapshot, and the rest go to a recipient
            // lookup.
            foreach (var uniqueId in missedGuids)
            {
                if (_snapshot.Mailboxes.ContainsUpn(uniqueId))
                    continue;

                if (_snapshot.GroupObjects.ContainsUpn(uniqueId))
                {
                    knownGroupIds.Add(uniqueId);
                    continue;
                }

                missedSaLookupIds.Add(uniqueId);
            }

            var collectedGroups = _snapshot.GroupObjects.TryGetAllByUpns(knownGroupIds);
            _snapshot.GroupSubjects.AppendRange(GetGroupSubjects(collectedGroups));
            // Known groups are already appended above, so returning here still records them.
            if (CollectionChecks.HasItems(missedSaLookupIds) == false)
                return;


            // Names already in UnmappedPrincipals are not sent to PowerShell again.
            var unresolvedIds = missedSaLookupIds.Where(id => _snapshot.UnmappedPrincipals.Contains(id) == false).ToList();
            if (unresolvedIds.Any())
            {
                // Queried by primary SMTP address. The call also appends each returned principal
                // to SecurityPrincipals.
                var securityPrincipals = GetSecurityPrincipalsByNames(connection, unresolvedIds);

                // A name counts as found when it matches the principal's UserPrincipalName, or its
                // UserFriendlyName when the UPN is empty, ignoring case. Names not found become
                // unmapped entries with fresh Guids.
                var missedResults = GetMissedNames(unresolvedIds, securityPrincipals,
                    principal => string.IsNullOrEmpty(principal.UserPrincipalName)
                        ? principal.UserFriendlyName
                        : principal.UserPrincipalName);

                foreach (var missedResult in missedResults)
                    _snapshot.UnmappedPrincipals.TryAppend(new NotResolvedObject
                    {
                        Id = System.Guid.NewGuid(),
                        Name = missedResult
                    });

                // Recipients that turn out to be group-typed are added as group subjects.
                _snapshot.GroupSubjects.AppendRange(GetGroupSubjects(securityPrincipals));
            }
        }

        /// <summary>
        /// Resolves Identities that not conform the Distinguished name format
        /// </summary>
        private void ResolveAndCollectMissedSendAs(IEnumerable<string> sendAs, IPowershellConnection connection)
        {
            // if not resolved - resolve as users 
            var missedSaLookupIds = new List<string>();
            var knownGroupIds = new List<string>();

            // Plain names are matched with Contains and TryGetAllByName, rather than the UPN
            // lookups used for distinguished names.
            foreach (var uniqueId in sendAs)
            {
                if (_snapshot.Mailboxes.Contains(uniqueId))
                    continue;

                if (_snapshot.GroupObjects.Contains(uniqueId))
                {
                    knownGroupIds.Add(uniqueId);
                    continue;
                }

                missedSaLookupIds.Add(uniqueId);
            }

            var collectedGroups = _snapshot.GroupObjects.TryGetAllByName(knownGroupIds);
            _snapshot.GroupSubjects.AppendRange(GetGroupSubjects(collectedGroups));
            if (CollectionChecks.HasItems(missedSaLookupIds) == false)
            {
                return;
            }

            // Names are resolved through BatchSecurityPrincipalResolver, built from the current
            // SecurityPrincipals and the configured batch size.
            var resolver = new BatchSecurityPrincipalResolver(_snapshot.SecurityPrincipals,
                (int)_collectorSettings.GetSecurityPrincipalBatchSize);
            var resolvedId = resolver.ResolveMissing(connection, missedSaLookupIds);
            foreach (var securityPrincipal in resolvedId)
            {
                _snapshot.SecurityPrincipals.TryAppend(securityPrincipal);
            }

            // Membership is tested after the append, so only names the resolver did not return are
            // recorded as unmapped.
            foreach (var unmapped in missedSaLookupIds.Where(id => _snapshot.SecurityPrincipals.Contains(id) == false))
                _snapshot.UnmappedPrincipals.TryAppend(new NotResolvedObject
                {
                    Id = System.Guid.NewGuid(),
                    Name = unmapped
                });


            _snapshot.GroupSubjects.AppendRange(GetGroupSubjects(resolvedId));
        }

        /// <summary>
        /// Runs the SID-based security principal command in GetSecurityPrincipalBatchSize batches
        /// and collects every parsed PSSecurityPrincipal. The handler adds each parsed list it
        /// receives.
        /// </summary>
        private List<PSSecurityPrincipal> GetSendAs(IPowershellConnection connection, IEnumerable<string> sidList)
        {
            var securityPrincipals = new List<PSSecurityPrincipal>();
            var rangeCommandCreator =
                GetSecurityPrincipalCreatorFactory.GetCreatorBySid(_collectorSettings.GetSecurityPrincipalBatchSize,
                    sidList);
            GetSecurityPrincipalResults(connection, rangeCommandCreator,
                PSSecurityPrincipalParser.Parse, principals => securityPrincipals.AddRange(principals));

            return securityPrincipals;
        }

        /// <summary>
        /// Queries recipients by primary SMTP address in GetRecipientBatchSize batches. Each result
        /// is converted to a PSSecurityPrincipal, appended to SecurityPrincipals at once, and also
        /// returned.
        /// </summary>
        private IEnumerable<PSSecurityPrincipal> GetSecurityPrincipalsByNames(IPowershellConnection connection,
            IEnumerable<string> nameList)
        {
            var securityPrincipals = new List<PSSecurityPrincipal>();
            var rangeCommandCreator =
                GetRecipientCreatorFactory.GetCreatorByPrimarySmtpAddress(_collectorSettings.GetRecipientBatchSize, nameList);

            GetSecurityPrincipalResults(connection, rangeCommandCreator,
                PSRecipientParser.Parse, principals =>
                {
                    TraceHelper.TraceVerbose("here");
                    foreach (var principal in principals)
                    {
                        var data = principal.ToShortString();
                        TraceHelper.TraceVerbose(data);
                        var securityPrincipal = PSSecurityPrincipalConverter.Convert(principal);
                        _snapshot.SecurityPrincipals.TryAppend(securityPrincipal);
                        securityPrincipals.Add(securityPrincipal);
                    }
                });

            return securityPrincipals;
        }

        /// <summary>
        /// Same pattern as GetSecurityPrincipalsByNames, but the recipient command is keyed by
        /// external Guid.
        /// </summary>
        private IEnumerable<PSSecurityPrincipal> GetRecipientsByExternalId(
            IPowershellConnection connection, IEnumerable<Guid> nameList)
        {
            var securityPrincipals = new List<PSSecurityPrincipal>();
            var rangeCommandCreator =
                GetRecipientCreatorFactory.GetCreatorByExternalId(_collectorSettings.GetRecipientBatchSize, nameList);

            GetSecurityPrincipalResults(connection, rangeCommandCreator,
                PSRecipientParser.Parse, principals =>
                {
                    TraceHelper.TraceVerbose("here");
                    foreach (var principal in principals)
                    {
                        var data = principal.ToShortString();
                        TraceHelper.TraceVerbose(data);
                        var securityPrincipal = PSSecurityPrincipalConverter.Convert(principal);
                        _snapshot.SecurityPrincipals.TryAppend(securityPrincipal);
                        securityPrincipals.Add(securityPrincipal);
                    }
                });

            return securityPrincipals;
        }

        /// <summary>
        /// Uses the user command and PSUserParser, keyed by external Guid. Callers rely on it both
        /// filling SecurityPrincipals and returning the list.
        /// </summary>
        private IEnumerable<PSSecurityPrincipal> GetUsersByExternalId(
            IPowershellConnection connection, IEnumerable<Guid> nameList)
        {
            var securityPrincipals = new List<PSSecurityPrincipal>();
            var rangeCommandCreator =
                GetUserCreatorFactory.GetCreatorByExternalId(_collectorSettings.GetRecipientBatchSize, nameList);

            GetSecurityPrincipalResults(connection, rangeCommandCreator,
                PSUserParser.Parse, principals =>
                {
                    TraceHelper.TraceVerbose("here");
                    foreach (var principal in principals)
                    {
                        var data = principal.ToShortString();
                        TraceHelper.TraceVerbose(data);
                        var securityPrincipal = PSSecurityPrincipalConverter.Convert(principal);
                        _snapshot.SecurityPrincipals.TryAppend(securityPrincipal);
                        securityPrincipals.Add(securityPrincipal);
                    }
                });

            return securityPrincipals;
        }

        /// <summary>
        /// PsObjectsEnumerator runs the range commands on the connection, and
        /// ProducerConsumerEnumerable.Run feeds the PSObjects to the consumer. The consumer parses
        /// each one with parser and passes the whole parsed list to handler, once for each source
        /// it receives.
        /// </summary>
        private static void GetSecurityPrincipalResults<T>(IPowershellConnection connection, IRangeCommandCreator creator,
            System.Func<PSObject, T> parser, System.Action<IEnumerable<T>> handler)
        {
            var psObjectsEnumerator =
                new PsObjectsEnumerator(connection, creator);
            ProducerConsumerEnumerable.Run(psObjectsEnumerator,
                source =>
                {
                    PSObject item = null;
                    var results = new List<T>();
                    foreach (var psObject in source)
                    {
                        item = psObject;
                        var element = parser(item);
                        results.Add(element);
                    }

                    handler(results);
                }, 100, 1000);
        }

        /// <summary>
        /// Builds a ProducerConsumer over the recipient-permission command for sidList. For each
        /// PSObject it parses a permission, stores it with Append in RecipientPermissions and
        /// records its Trustee in resolvedIdList.
        /// </summary>
        private ProducerConsumer<PSObject> CreateUpnWorker(IPowershellConnection connection, IEnumerable<string> sidList, ICollection<string> resolvedIdList)
        {
            var rangeCommandCreator = new GetRecipientPermissionCreator(sidList);

            var psObjectsEnumerator = new PsObjectsEnumerator(connection, rangeCommandCreator);

            return new ProducerConsumer<PSObject>(psObjectsEnumerator, source =>
            {
                var sendAs = PSRecipientPermissionParser.Parse(source);
                _snapshot.RecipientPermissions.Append(sendAs);
                resolvedIdList.Add(sendAs.Trustee);
            });
        }

        #endregion

        /// <summary>
        /// Disposes the filter if it implements IDisposable and clears the field. Both
        /// GetGroupSubjects overloads depend on _unique, so nothing that produces group subjects
        /// should be called afterwards.
        /// </summary>
        public void Dispose()
        {
            (_unique as IDisposable)?.Dispose();
            _unique = null;
        }
    }
}
