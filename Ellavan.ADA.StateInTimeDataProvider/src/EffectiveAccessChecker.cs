/*
 * Computes per-account effective permissions on one directory object's security descriptor through
 * the Authz effective-access API. EvaluatePermissions resolves SID aliases in the descriptor and
 * collects the distinct ACE SIDs. It expands group ACEs through the membership provider so that
 * each non-group member is evaluated with that group's SID added to its token. Directly listed
 * non-group SIDs get Everyone and Authenticated Users in their token, and groups are evaluated as
 * themselves. A baseline for Everyone plus Authenticated Users is also computed, and a
 * SID-to-object-class LRU cache persists across calls on one instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using Ellavan.ADA.ActiveDirectory.Services;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.DBReporting;
using Ellavan.ADA.Common.MembershipTracking;
using Ellavan.ADA.Common.Snapshot;
using Ellavan.ADA.StateInTimeDataProvider.EffectivePermissions;
using Ellavan.Common.EffectiveAccess;
using Ellavan.Common.Services.Data;

internal sealed class EffectiveAccessChecker: IDisposable
{
   private static readonly SecurityIdentifier NullSid = new SecurityIdentifier(WellKnownSidType.NullSid, null);
   private static readonly SecurityIdentifier WorldSid = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
   private static readonly SecurityIdentifier AuthenticatedUserSid = new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null);

	private AuthzEffectiveAccessManager authzClient;
    private AuthzResourceManager resourceManager;

    /// <summary>
    /// Caches the object-class string per SID, up to 5000 entries, so a SID repeated across many
    /// descriptors skips the snapshot lookup.
    /// </summary>
    private readonly LruCache<SecurityIdentifier, string> associatedIdentities =
        new LruCache<SecurityIdentifier, string>(5000);

    private readonly DomainSnapshot snapshot;
    private readonly IAuthzEffectiveAccessRequestProvider entriesProvider;
    private readonly IMembershipProvider membershipProvider;

    public EffectiveAccessChecker(
        IAuthzEffectiveAccessRequestProvider entriesProvider,
        IMembershipProvider membershipProvider,
        DomainSnapshot snapshot)
    {
        // Every AuthzUserClientContext is created against this resource manager, and the same
        // instance backs authzClient, so contexts and queries share one manager.
        this.resourceManager = new AuthzLocalResourceManager();
        this.authzClient = new AuthzEffectiveAccessManager(this.resourceManager);
        this.entriesProvider = entriesProvider;
        this.membershipProvider = membershipProvider;
        this.snapshot = snapshot;
    }

    /// <summary>
    /// Returns one response per visible SID plus DefaultPermissions. A response is null when the
    /// request provider returns no request or the request has no usable property-level entry.
    /// </summary>
    public EffectivePermissions EvaluatePermissions(SecurityDescriptorEntity descriptorEntity, ADObject adObject)
    {
        EffectiveAccessRequest request;
        var securityDescriptorPermission = new EffectivePermissions();
        var descriptor = this.GetSecurityDescriptorWithResolvedSidAliases(descriptorEntity.SecurityDescriptor, snapshot, adObject);

        request = this.entriesProvider.CreateRequest(descriptorEntity.ObjectType);
        var rawSecurityDescriptor = new RawSecurityDescriptor(descriptor);
        
        // Maps each account to the SIDs added to its token: group ACE SIDs it reaches through
        // membership, plus Everyone and Authenticated Users for a directly listed non-group SID. A
        // null set means the SID is a group evaluated as itself.
        var discretionaryAclSidList = new Dictionary<SecurityIdentifier, HashSet<SecurityIdentifier>>();


        foreach (var aceSid in GetDiscretionaryAclSidList(rawSecurityDescriptor.DiscretionaryAcl))
        {
            // ACE SIDs with no object in the snapshot storage are dropped before any type lookup
            // or membership expansion.
            if (!IsSidVisible(aceSid))
            {
                continue;
            }
            var associatedIdentity = associatedIdentities.Get(aceSid);
            if (associatedIdentity == null)
            {
                var objectProperties = snapshot.Storage.SecurityIdentifierStorage.GetObjectProperties(aceSid)
                    ?.FirstOrDefault();
                if (objectProperties != null)
                {
                    associatedIdentity = TypeManager.GetObjectType(
                        objectProperties.GetPropertyValue(ADProp.ObjectClass));
                }

                // A SID with no resolvable object class is cached as an empty string, so later
                // ACEs with that SID do not repeat the storage lookup.
                associatedIdentities.Add(aceSid, associatedIdentity ?? string.Empty);
            }

            // Only a SID whose class resolves to "group" is expanded. Unresolved SIDs fall to the
            // else branch and are treated like accounts.
            if (associatedIdentity == "group")
            {
                var aceGropMembershipSids = this.membershipProvider.GetMembership(aceSid);
                new GroupVisitor().Visit(
                    aceGropMembershipSids,
                    securityPrincipal =>
                    {
                        // Nested groups are walked by the visitor but not recorded; only non-group
                        // principals receive the ACE group's SID. A principal reached from ACE
                        // groups G1 and G2 collects both SIDs in one set.
                        if (!(securityPrincipal is Group))
                        {
                            if (!discretionaryAclSidList.TryGetValue(securityPrincipal.Sid, out var ace))
                            {
                                ace = new HashSet<SecurityIdentifier>();
                                discretionaryAclSidList.Add(securityPrincipal.Sid, ace);
                            }

                            ace.Add(aceSid);
                        }
                    });
                // The group itself is listed with a null set so that it is evaluated as itself.
                // ContainsKey avoids a duplicate-key exception if the SID is already present.
                if (!discretionaryAclSidList.ContainsKey(aceSid))
                {
                    discretionaryAclSidList.Add(aceSid, null);
                }
            }
            else
            {
                // A SID already added through group expansion keeps its groups and gains Everyone
                // and Authenticated Users. A user with its own ACE and membership in an ACE group
                // is therefore evaluated once, with all of them.
                if (!discretionaryAclSidList.TryGetValue(aceSid, out var ace))
                {
                    ace = new HashSet<SecurityIdentifier>();
                    discretionaryAclSidList.Add(aceSid, ace);
                }

                ace.Add(WorldSid);
                ace.Add(AuthenticatedUserSid);
            }
        }

        // Keys are filtered again because the member SIDs added by the visitor were never checked
        // for visibility.
        foreach (var sidInfo in discretionaryAclSidList.Where(p => IsSidVisible(p.Key)))
        {
            if (sidInfo.Value == null)
            {
                securityDescriptorPermission.Permissions.Add(
                    sidInfo.Key, CalculateEffectiveAccess(sidInfo.Key, rawSecurityDescriptor, request));
                continue;
            }

            // Empty sets are skipped, so such a SID gets no entry.
            if (!sidInfo.Value.Any()) continue;

            securityDescriptorPermission.Permissions.Add(
                sidInfo.Key, CalculateEffectiveAccess(sidInfo.Key, sidInfo.Value, rawSecurityDescriptor, request));
        }

        // Baseline access: Everyone is the queried principal and Authenticated Users is added to
        // its token.
        securityDescriptorPermission.DefaultPermissions =
        CalculateEffectiveAccess(
            WorldSid, new[] { AuthenticatedUserSid }, rawSecurityDescriptor, request);

        return securityDescriptorPermission;
    }

    private string GetSecurityDescriptorWithResolvedSidAliases(
        string securityDescriptor,
        DomainSnapshot snapshot,
        ADObject adObject)
    {
        var securityDescriptorHelper = new SecurityDescriptorHelper(snapshot);
        return securityDescriptorHelper.ReplaceSidAliasesInSecurityDescriptor(
            securityDescriptor, adObject);
    }

    /// <summary>
    /// Each extra SID is added with SeGroupEnabled, so Authz treats it as an enabled group in the
    /// queried principal's token. A null request short-circuits to null before any context is
    /// created.
    /// </summary>
    private EffectiveAccessResponse CalculateEffectiveAccess(
        SecurityIdentifier querySid,
        IReadOnlyCollection<SecurityIdentifier> sidsIncludedInAccessToken,
        RawSecurityDescriptor securityDescriptor,
        EffectiveAccessRequest request)
    {
        if (request == null)
        {
            return null;
        }
        var userSidAttributes = new List<AuthzSidAttributes>();

        foreach (var sid in sidsIncludedInAccessToken)
        {
            userSidAttributes.Add(
                new AuthzSidAttributes
                {
                    Sid = sid,
                    Attributes = SidAttributes.SeGroupEnabled
                });
        }

        // The client context is disposed as soon as its single evaluation returns.
        using (var authzUserClientContext = new AuthzUserClientContext(resourceManager, querySid))
        {
            authzUserClientContext.AddSidToContext(userSidAttributes, null);
            return CalculateEffectiveAccess(authzUserClientContext, securityDescriptor, request);
        }
    }

    /// <summary>
    /// Evaluates the SID without extra token SIDs. It is used for group SIDs evaluated as
    /// themselves.
    /// </summary>
    private EffectiveAccessResponse CalculateEffectiveAccess(
        SecurityIdentifier querySid,
        RawSecurityDescriptor securityDescriptor,
        EffectiveAccessRequest request)
    {
        if (request == null)
        {
            return null;
        }
        using (var authzUserClientContext = new AuthzUserClientContext(resourceManager, querySid))
        {
            return CalculateEffectiveAccess(authzUserClientContext, securityDescriptor, request);
        }
    }


    private EffectiveAccessResponse CalculateEffectiveAccess(
        AuthzClientContext authzClientContext,
        RawSecurityDescriptor securityDescriptor,
        EffectiveAccessRequest request)
    {
        // Three Authz queries run only when the first property-level entry has a non-empty
        // ObjectId; otherwise the result is null. The first query asks for that entry alone.
        var noteTypeParameter = request.Entries.FirstOrDefault(p => p.Level == ObjectTypeLevel.Property);
        if (noteTypeParameter.ObjectId != Guid.Empty)
        {
            var requestSelectProperty = new EffectiveAccessRequest();
            requestSelectProperty.Entries.Add(noteTypeParameter);

            var accessResponseSelectProperty =
                authzClient.GetEffectiveAccess(authzClientContext, securityDescriptor, requestSelectProperty);

            // The second query reuses the same request, now holding the property entry followed by
            // every PropertySet entry, and contributes the property-set results.
            requestSelectProperty.Entries.AddRange(request.Entries.Where(t => t.Level == ObjectTypeLevel.PropertySet));

            var accessResponsePropertyGroup =
                authzClient.GetEffectiveAccess(authzClientContext, securityDescriptor, requestSelectProperty);

            // The third query is rebuilt from scratch: the property entry, a PropertySet entry
            // with an empty ObjectId, then every Property-level entry from the request.
            requestSelectProperty.Entries.Clear();
            requestSelectProperty.Entries.Add(noteTypeParameter);
            requestSelectProperty.Entries.Add(new Ellavan.Common.EffectiveAccess.ObjectType
            {
                ObjectId = Guid.Empty,
                Level = ObjectTypeLevel.PropertySet
            });
            requestSelectProperty.Entries.AddRange(request.Entries.Where(t => t.Level == ObjectTypeLevel.Property));

            var accessResponse = authzClient
                    .GetEffectiveAccess(authzClientContext, securityDescriptor, requestSelectProperty);

            // Each partial response contributes a different slice, which MargeResponses assembles
            // in query order.
            return MargeResponses(accessResponseSelectProperty, accessResponsePropertyGroup, accessResponse);
        }
        return null;
    }

	private bool IsSidVisible(SecurityIdentifier securityIdentifier)
	{
		var securityIdentifierVisibilityFilter = snapshot.Storage.SecurityIdentifierStorage;
        return securityIdentifierVisibilityFilter.GetObjectProperties(securityIdentifier)?.FirstOrDefault() != null;
	}

	/// <summary>
	/// Builds one response from the first entry of the first response, the PropertySet entries of
	/// the second and the Property entries of the third, in that order. Any input must be non-null,
	/// and the first must have at least one entry, or First throws.
	/// </summary>
	private static EffectiveAccessResponse MargeResponses(
        EffectiveAccessResponse responseProperty,
        EffectiveAccessResponse responsePropertyGroup,
        EffectiveAccessResponse responsePropertyValue)
    {
        var response = new EffectiveAccessResponse
        {
            Entries = { responseProperty.Entries.First() }
        };

        response.Entries.AddRange(
            responsePropertyGroup.Entries.Where(
                p => p.ObjectType.Level == ObjectTypeLevel.PropertySet));

        response.Entries.AddRange(
            responsePropertyValue.Entries.Where(
                p => p.ObjectType.Level == ObjectTypeLevel.Property));

        return response;
    }

    /// <summary>
    /// Only authzClient is disposed here.
    /// </summary>
    public void Dispose()
    {
        authzClient?.Dispose();
    }

   /// <summary>
   /// Collapses the ACL to distinct SIDs, so a principal named in several ACEs is evaluated once.
   /// Each ACE is read through a KnownAce cast to get its SID.
   /// </summary>
   private static IEnumerable<SecurityIdentifier> GetDiscretionaryAclSidList(GenericAcl genericAcl)
   {
        var securityIdentifiers = new HashSet<SecurityIdentifier>();

        var enumerator = genericAcl.GetEnumerator();
        while(enumerator.MoveNext())
        {
            var sid = ((KnownAce) enumerator.Current).SecurityIdentifier;
            if (securityIdentifiers.Contains(sid))
                continue;

            securityIdentifiers.Add(sid);
        }

       return securityIdentifiers;
    }
}
