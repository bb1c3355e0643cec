/*
 * Resolves the nested membership of Exchange Online groups in parallel, walking each group tree
 * through a PowerShell resolver where it accepts a group and through Microsoft Graph otherwise.
 * CollectMembership reads the input in batches, hands each batch to a background runner that gets
 * a connection from the PowerShell pool, and waits for every runner. Each runner walks its groups
 * one after another on that connection and passes each walk's result to the caller's handler.
 * While walking, newly seen recipients and Graph-discovered groups are appended to the shared
 * snapshot's security principals, and Graph members that are not groups go to the users handler
 * given at construction.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management.Automation;

using Ellavan.ADA.ActiveDirectory.Services;
using Ellavan.ADA.ExchangeServer;
using Ellavan.Common.AzureApi;
using Ellavan.Common.AzureApi.Common;
using Ellavan.Common.MicrosoftGraph;
using Ellavan.Common.Powershell;
using Ellavan.Common.Services;
using Ellavan.Common.Services.Collections;
using Ellavan.Common.Services.Threading;
using Ellavan.O365.AzureAd.MsGraph.Membership;
using Ellavan.O365.MailboxPermissions.Snapshot;

namespace Ellavan.O365.MailboxPermissions
{
    public class MailboxMembershipCollector : IDisposable
    {
        /// <summary>
        /// The snapshot instance is shared by every runner this collector starts, so all of them
        /// read and append to the same collections.
        /// </summary>
        public MailboxMembershipCollector(IPowershellConnectionPool pool, IGraphApiConnection graphApiConnection,
            ExchangeOnlineSnapshot eoSnapshot, Action<SecurityPrincipal> graphUsersHandler)
        {
            _pool = pool;
            _graphApiConnection = graphApiConnection;
            _eoSnapshot = eoSnapshot;
            _graphUsersHandler = graphUsersHandler;
        }

        public void CollectMembership(IEnumerable<Subject> groups, Action<Group> membershipHandler,
            int readingBufferSize, int processingSize)
        {
            // Only the Exchange object id (as Guid) and the object type of each subject carry
            // over; other subject fields are not used for the walk.
            CollectMembership(groups.Select(g => new Group
            {
                Guid = g.ExchangeObjectId,
                ObjectType = g.ObjectType
            }), membershipHandler, readingBufferSize, processingSize);
        }
        public void CollectMembership(IEnumerable<Group> groups, Action<Group> membershipHandler, int readingBufferSize, int processingSize)
        {
            // Filled from the batch callback, one runner per batch; it is only read by WaitAll
            // after Run has returned.
            var runners = new List<AsyncTaskRunner>();
            ProducerConsumerEnumerable.Run<Group>(
                groups.GetEnumerator(), 
                groupsCollection => {
                var runner = DelegateMembershipToPool(groupsCollection, _pool, membershipHandler);
                runners.Add(runner);
            }, processingSize, readingBufferSize);
                // Blocks until every batch runner finishes, so the membership handler is not
                // invoked after CollectMembership returns.
                AsyncTaskRunner.WaitAll(runners);
        }

        private AsyncTaskRunner DelegateMembershipToPool(IEnumerable<Group> groups, IPowershellConnectionPool pool, Action<Group> membershipHandler)
        {
            // The action is only built here; the batch is enumerated later on the background
            // runner, inside the connection it receives.
            var loadMembership = MembershipAction(groups, membershipHandler);
            return ThreadPoolHelper.RunInBackground(pool, loadMembership, 3);
        }

        private Action<IPowershellConnection> MembershipAction(IEnumerable<Group> groups, Action<Group> membershipHandler)
        {
            return connection =>
            {
                // Each group is walked lazily as the producer pulls it, and the walk result (null
                // when the walk failed) is given to membershipHandler.
                ProducerConsumer<Group> groupsProducer = new ProducerConsumer<Group>(
                    new GenericEnumerator<Group, Group>(
                        groups.GetEnumerator(),
                        group => WalkforMembers(connection, group)),
                    membershipHandler);

                groupsProducer.Run();
            };
        }

        /// <summary>
        /// Callback for the PowerShell resolver, called with each recipient result it reads. Group
        /// mailboxes get IsDirSynced from the Graph group found by external directory id, with a
        /// missing value treated as false.
        /// </summary>
        private void GetExchangeRecipient(PSObject psResult)
        {
            PSSecurityPrincipal principal = PSSecurityPrincipalParser.Parse(psResult);
            if (principal.RecipientTypeDetails.EqualsOrdinalIgnoreCase("GroupMailbox"))
            {
                IGraphGroup graphGroup = 
                    GraphObjectsApiFactory
                    .GraphObjectsApiFactoryInstance
                    .CreateGraphObjectsApi<IGraphGroup>(_graphApiConnection)
                    .GetByObjectId(
                        _graphApiConnection, 
                        principal.ExternalDirectoryObjectId.ToString());
                principal.IsDirSynced = graphGroup.DirSyncEnabled.GetValueOrDefault();
            }
            // A recipient already known by Exchange id in any of the four snapshot collections is
            // not appended again.
            if (_eoSnapshot.SecurityPrincipals.ContainsByExchangeId(principal.ExchangeObjectId) ||
                _eoSnapshot.Mailboxes.ContainsExchangeId(principal.ExchangeObjectId) ||
                _eoSnapshot.GroupObjects.ContainsExchangeId(principal.ExchangeObjectId) ||
                _eoSnapshot.UnifiedGroups.ContainsExchangeId(principal.ExchangeObjectId))
            {
                PSSecurityPrincipal exchangeGroup;
                // An entry whose Exchange id equals its external id was created from Graph data by
                // CreateExchangeSecurityPrincipal, so the real external id from Exchange is passed
                // to the update.
                if (_eoSnapshot.SecurityPrincipals.TryFindByExchangeObjectId(principal.ExchangeObjectId, out exchangeGroup) &&
                    exchangeGroup.ExchangeObjectId == exchangeGroup.ExternalDirectoryObjectId)
                {
                    _eoSnapshot.SecurityPrincipals.UpdateExchangeByExternalId(principal.ExchangeObjectId, principal.ExternalDirectoryObjectId);
                }
                return;
            }

            _eoSnapshot.SecurityPrincipals.TryAppend(principal);
        }

        /// <summary>
        /// All members are tagged with ParentObjectId in a first pass before any are handed on, so
        /// the users handler and the snapshot only see tagged members.
        /// </summary>
        private void ProcessNestedSecurityPrincipals(IEnumerable<SecurityPrincipal> addedMembers, Group parent)
        {
            foreach (var member in addedMembers)
            {
                member.Properties.Add("ParentObjectId", parent.Guid.ToString());
            }
            foreach (var member in addedMembers)
            {
                if ((member) is Group)
                {
                    var exchangeMember = CreateExchangeSecurityPrincipal(member);
                    // Graph-discovered groups are matched by external id because their Exchange id
                    // is only the Graph Guid.
                    if (!_eoSnapshot.SecurityPrincipals.ContainsByExternalId(exchangeMember.ExternalDirectoryObjectId) &&
                        !_eoSnapshot.GroupObjects.ContainsExternalId(exchangeMember.ExternalDirectoryObjectId) &&
                        !_eoSnapshot.UnifiedGroups.ContainsExternalId(exchangeMember.ExternalDirectoryObjectId))
                    {
                        _eoSnapshot.SecurityPrincipals.TryAppend(exchangeMember);
                    }
                }
                else
                {
                    _graphUsersHandler(member);
                }
            }
        }

        /// <summary>
        /// Graph data gives no separate Exchange id, so both ids are set to the Graph Guid.
        /// IsDirSynced is set only when the property exists and parses as a boolean, otherwise it
        /// keeps its default.
        /// </summary>
        private static PSSecurityPrincipal CreateExchangeSecurityPrincipal(SecurityPrincipal user)
        {
            PSSecurityPrincipal exchangeMember = new PSSecurityPrincipal()
            {
                Name = user.Name,
                ExchangeObjectId = user.Guid,
                ExternalDirectoryObjectId = user.Guid,
                Type = user.ObjectType
            };
            if (user.Properties != null)
            {
                String dirsync;
                Boolean isDirSynced;
                if (user.Properties.TryGetValue(SecurityPrincipalExtension.DirSyncEnabledKey, out dirsync) && Boolean.TryParse(dirsync, out isDirSynced))
                {
                    exchangeMember.IsDirSynced = isDirSynced;
                }
            }

            return exchangeMember;
        }

        /// <summary>
        /// Errors are traced and null returned so one failing group does not stop the rest of the
        /// batch.
        /// </summary>
        private Group WalkforMembers(IPowershellConnection connection, Group groupToProcess)
        {
            Group result = null;
            try
            {
                result = Walk(connection, groupToProcess);
            }
            catch (Exception ex)
            {
                var message = $"Failed to resolve membership for applied job settings. Exception: {ex.ToString()}";
                Trace.TraceError(message);
            }
            return result;
        }

        private Group Walk(IPowershellConnection connection, Group rootGroup)
        {
            // The traversal fills a clone, leaving the caller's group unchanged. The entry check
            // uses the original; if neither resolver accepts it, the clone is returned without
            // members.
            var root = rootGroup.CloneGroup();
            var exchangeResolver = new PowershellMembershipResolver(connection, GetExchangeRecipient);
            var graphResolver = new MsGraphMembershipResolver(_graphApiConnection);
            
            if (exchangeResolver.CheckGroup(rootGroup) || graphResolver.CheckGroup(rootGroup))
            {
                _membershipTraversal.Traverse(
                    root,
                    g =>
                    {
                        IEnumerable<SecurityPrincipal> value;
                        // The Exchange resolver wins when both accept a group; only Graph results
                        // are re-typed and recorded in the snapshot.
                        if (exchangeResolver.CheckGroup(g)) 
                            value = exchangeResolver.Resolve(g);
                        else
                        {
                            if (graphResolver.CheckGroup(g))
                            {
                                value = graphResolver.Resolve(g);
                                if (value.Any())
                                {
                                    ReIndexGroupTypes(value);
                                    ProcessNestedSecurityPrincipals(value, g);
                                }
                            }
                            else
                            {
                                // An empty list ends that branch of the traversal for groups
                                // neither resolver handles.
                                value = new List<SecurityPrincipal>();
                            }
                        }
                        return value;
                    });
            }

            return root;
        }

        /// <summary>
        /// Members that are not groups are skipped.
        /// </summary>
        private static void ReIndexGroupTypes(IEnumerable<SecurityPrincipal> securityPrincipals)
        {
            foreach (var securityPrincipal in securityPrincipals)
            {
                Group group = securityPrincipal as Group;
                if (group == null)
                    continue;

                ReIndexGroupTypes(group);
            }
        }

        /// <summary>
        /// Both properties must exist and parse as booleans, or ObjectType stays unchanged.
        /// Example: SamAccountNameIsNullOrWhiteSpace "True" with IsSecurityEnabled "True" gives the
        /// advanced group type, "True" with "False" the distribution group type, and "False" the
        /// group mailbox type whatever the security flag.
        /// </summary>
        private static void ReIndexGroupTypes(Group g)
        {
            var graphGroup = g;

            String samEnabledStr;
            if (!graphGroup.Properties.TryGetValue("SamAccountNameIsNullOrWhiteSpace", out samEnabledStr))
                return;

            bool samEnabled;
            if (!bool.TryParse(samEnabledStr, out samEnabled))
                return;

            var graphGroup1 = g;

            String securityEnabledStr;
            if (!graphGroup1.Properties.TryGetValue("IsSecurityEnabled", out securityEnabledStr))
                return;

            bool securityEnabled;
            if (!bool.TryParse(securityEnabledStr, out securityEnabled))
                return;

            if (samEnabled)
            {
                if (securityEnabled)
                {
                    g.ObjectType = SecurityPrincipalExtension.AdvancedGroupObjectType;
                    return;
                }
                g.ObjectType = SecurityPrincipalExtension.DistributionGroupObjectType;
                return;
            }
            g.ObjectType = SecurityPrincipalExtension.GroupMailboxObjectType;
        }

        public void Dispose()
        {
            // Only the traversal is disposed; the pool and Graph connection passed in are left to
            // their owner.
            _membershipTraversal?.Dispose();
        }

        private readonly IPowershellConnectionPool _pool;
        private readonly IGraphApiConnection _graphApiConnection;
        private readonly ExchangeOnlineSnapshot _eoSnapshot;
        private readonly Action<SecurityPrincipal> _graphUsersHandler;
        /// <summary>
        /// One traversal instance is used by every runner's walk.
        /// </summary>
        private readonly MembershipTraversal _membershipTraversal = new MembershipTraversal();
    }
}
