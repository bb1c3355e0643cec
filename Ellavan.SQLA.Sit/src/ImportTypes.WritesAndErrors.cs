/*
 * Writes securable objects, their ACLs and principals' effective memberships into the
 * configuration repository, and raises import errors along the way, some of them only once.
 * WriteSecurableObjects turns each object not yet imported into a repository value, writes it and
 * passes the write result to the exclusion set. The Write*Acls helpers remap one ACL collection
 * onto every permission scope of a class, then write it and cache it in a ConfRepObjectIdCache.
 * RegisterPrincipal must run for a principal and for every principal it belongs to before
 * WriteEffectiveMemberships can find them in PrincipalNodesById. The error helpers share
 * ReportedErrors and ReportedObjectErrors, so an error already in those collections is not raised
 * again.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Ellavan.Common.SitLib.Upload.DataBase;
using Ellavan.Common.SitLib.Upload.DataBase.ConfRep;
using Ellavan.Common.SitLib.Upload.DataBase.SRSConfigurationReporting;
using Ellavan.Common.SitLib.Upload.Importer;
using Ellavan.Common.SitLib.Upload.Importer.Common;
using Ellavan.SQLA.Sit.ObjectModel;
using Ellavan.SQLA.Sit.Upload.DataBase.ConfRep;
using Ellavan.SQLA.Sit.Upload.Importer.Permissions;

internal partial class ImportTypes : CommonImporter
{
    /// <summary>
    /// True only for the two mapped login kinds, certificate and asymmetric key; any other
    /// LoginType gives false.
    /// </summary>
    private static bool IsCertificateOrAsymmetricLogin(Login sl) => sl.LoginType == ServerPrincipalType.CERTIFICATE_MAPPED_LOGIN || sl.LoginType == ServerPrincipalType.ASYMMETRIC_KEY_MAPPED_LOGIN;

    /// <summary>
    /// Plain == string comparison, so it is ordinal and case-sensitive: a schema named "DBO" does
    /// not match.
    /// </summary>
    private static bool MatchesFirstSchemaName(Schema sitSecurableObject) => sitSecurableObject.Name == "dbo";
    private static bool MatchesSecondSchemaName(Schema sitSecurableObject) => sitSecurableObject.Name == "sys";

    /// <summary>
    /// Maps every credential key to an AclEntry, or to null when no owner with a principal id can
    /// be found. It works in two passes, so owner lookups in the second pass can rely on the direct
    /// entries made in the first.
    /// </summary>
    private static IDictionary<ObjectId, AclEntry> ResolveInheritedAcls(IDictionary<ObjectId, SecurableKey> dbCredentials)
    {
        var ret = new Dictionary<ObjectId, AclEntry>();

        // First pass: a credential that has its own principal id gets an entry with that id and
        // the flag false.
        foreach (var keyedDbCred in dbCredentials)
        {
            if (keyedDbCred.Value.GetPrincipalId().HasValue)
            {
                ret.Add(keyedDbCred.Key, new AclEntry(keyedDbCred.Value.GetPrincipalId(), false));
            }
        }

        // Second pass: for each credential still unresolved, follow GetOwnerId through
        // dbCredentials until an owner already in ret is reached. Example: A is owned by B, and B
        // has principal id 7; the first pass gives B (7, false), and here A gets (7, true).
        foreach (var keyedDbCred in dbCredentials)
        {
            // Keys resolved in the first pass, or recorded by an earlier walk, are skipped, so
            // ret.Add below never sees a key twice.
            if (ret.ContainsKey(keyedDbCred.Key))
            {
                continue;
            }

            var dbCred = keyedDbCred.Value;
            AclEntry knownOwnerInfo = null;

            var visitedDbCredIds = new LinkedList<ObjectId>();
            visitedDbCredIds.AddLast(keyedDbCred.Key);
            var walkedDbCredIds = new HashSet<ObjectId> { keyedDbCred.Key };
            while (true)
            {
                // An owner already in ret ends the walk. Its value may be null if an earlier walk
                // failed, and that null is then copied.
                if (ret.TryGetValue(dbCred.GetOwnerId(), out var knownDbCredOwnerInfo))
                {
                    knownOwnerInfo = knownDbCredOwnerInfo;
                    break;
                }

                // An owner that is not a credential in the input ends the walk with no owner
                // information.
                if (!dbCredentials.TryGetValue(dbCred.GetOwnerId(), out var dbScopedCred))
                {
                    knownOwnerInfo = null;
                    break;
                }

                // An owner with the same securable id as the current credential ends the walk;
                // knownOwnerInfo keeps the null it was given at the start.
                if (dbCred.GetSecurableId() == dbScopedCred.GetSecurableId())
                {
                    break;
                }

                // An ownership cycle ends the walk the same way, with a null entry.
                if (!walkedDbCredIds.Add(dbCred.GetOwnerId()))
                {
                    break;
                }

                dbCred = dbScopedCred;
            }

            // An entry found by the walk is copied with the flag true, which marks it as inherited
            // rather than direct.
            AclEntry ownerInfo = null;

            if (knownOwnerInfo != null)
            {
                ownerInfo = new AclEntry(knownOwnerInfo.GetSourceId(), true);
            }

            // visitedDbCredIds holds only the starting key, so only that key is recorded here,
            // possibly with a null value.
            foreach (var visitedDbCredId in visitedDbCredIds)
            {
                ret.Add(visitedDbCredId, ownerInfo);
            }
        }

        return ret;
    }

    /// <summary>
    /// For each object: skip it if already imported, build its value, load permission texts, check
    /// the id pair, then write the object and record its permissions.
    /// </summary>
    private void WriteSecurableObjects(IEnumerable<SitSecurableObject> sitDbObjects, ExclusionSet exclusions, int securableClass, ImportContext context, SecurableTarget target)
    {
        foreach (var sitDbObject in sitDbObjects)
        {
            if (IsAlreadyImported(sitDbObject.ObjectId, context, exclusions))
            {
                continue;
            }

            ConfRepObjectValue2 confRepObjectValue2 = null;
            // A database-scoped credential goes through the credential factory; every other object
            // type goes through the generic securable factory.
            if (sitDbObject.ObjectType == ObjectType.DatabaseScopedCredential)
            {
                confRepObjectValue2 = ObjectFactory.CreateCredentialValue((DatabaseScopedCredential)sitDbObject, securableClass, context.ConfObjectComputerName);
            }
            else
            {
                confRepObjectValue2 = ObjectFactory.CreateSecurableValue(sitDbObject, securableClass, context.ConfObjectComputerName);
            }
            // Runs before the id-pair check, so permission texts are loaded even for objects that
            // are then skipped.
            LoadSqlPermissionTexts(((IConfRepObject)confRepObjectValue2.ConfRepObject).ObjectType, target);

            var idPair = exclusions.CreateIdInfoPair(sitDbObject.ObjectId, sitDbObject.SecurableId, sitDbObject.ParentId);
            // If the target id is not a direct source, the object is traced, reported once as a
            // warning and not written.
            if (!IsDirectIdSource(idPair.GetTargetId()))
            {
                trace.TraceError("Skipping conf rep for object - REPORT VALIDATION FAILED: {0}##{1}##{2}##{3}##{4}",
                    FormatObjectId(sitDbObject.ParentId), sitDbObject.Name, sitDbObject.Path, context.GetName(), sitDbObject.ObjectType.ToString());
                RaiseUniqueObjectError(SeverityLevel.Warning, new PendingObjectEntry(sitDbObject), sitDbObject.ParentId, context);
                continue;
            }

            // The write result goes on to the exclusion set together with the same id pair.
            var confRepObjectWriteResult = ConfRepWriter.Write(confRepObjectValue2, idPair.GetSourceId(), idPair.GetTargetId(), idPair.IsEnabled());
            WriteObjectPermissions(exclusions, sitDbObject, target, idPair, confRepObjectWriteResult);
        }
    }

    /// <summary>
    /// Lazy filter: drops permissions whose first path element is a dropped principal id. First()
    /// throws on an empty SecurableObjectPath, and because of yield this happens during
    /// enumeration, not at the call.
    /// </summary>
    private IEnumerable<Permission> EnumeratePermissions(IEnumerable<Permission> permissions, HashSet<SecurableObjectId> droppedRestrictedUserPrincipalIds)
    {
        foreach (var permission in permissions)
        {
            if (droppedRestrictedUserPrincipalIds.Contains(permission.PermissionPath.SecurableObjectPath.First()))
            {
                continue;
            }

            yield return permission;
        }
    }

    /// <summary>
    /// Builds the required mask by OR-ing the trimmed bits of each listed name at SERVER class. It
    /// is true only when every required bit is granted: required 0110 with granted 0111 passes,
    /// granted 0100 fails. An empty required mask always passes.
    /// </summary>
    private bool HasServerPermission(BitSet grantedBits, TargetSet resolver)
    {
        var requiredBits = BitSet.Empty;
        foreach (string permissionName in new string[] { FormatStrings.GetString(1048351467) })
        {
            requiredBits |= resolver.GetTrimmedPermission((SecurableTarget)PermissionClass.SERVER, permissionName);
        }

        return (requiredBits & grantedBits) == requiredBits;
    }

    /// <summary>
    /// Same all-bits test as above, for a single permission name at DATABASE class.
    /// </summary>
    private bool HasDatabasePermission(BitSet grantedBits, TargetSet resolver)
    {
        var requiredBits = resolver.GetTrimmedPermission((SecurableTarget)PermissionClass.DATABASE, FormatStrings.GetString(1048355316));
        return (requiredBits & grantedBits) == requiredBits;
    }

    /// <summary>
    /// True if any one granted set holds all required bits; an empty collection gives false.
    /// </summary>
    private bool HasEndpointPermission(ICollection<BitSet> grantedBitSets, TargetSet resolver)
    {
        var requiredBits = resolver.GetTrimmedPermission((SecurableTarget)PermissionClass.ENDPOINT, FormatStrings.GetString(1048355316));
        foreach (var grantedBits in grantedBitSets)
        {
            if ((requiredBits & grantedBits) == requiredBits)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// With a context the violation is reported with its name, path and id; without one, the
    /// base-class event is raised.
    /// </summary>
    private void RaiseImportError(SeverityLevel severity, ImportContext context)
    {
        if (context != null)
        {
            RaiseImportErrorWithContext(severity, context);
            return;
        }

        base.RaiseSchemaViolationImportErrorEvent(severity);
    }

    private void RaiseImportErrorWithContext(SeverityLevel severity, ImportContext context)
    {
        ReportSchemaViolation(severity, context.GetName(), context.GetPath(), context.GetObjectId().Id);
    }

    /// <summary>
    /// A null context is allowed; the exception is then built from the message alone.
    /// </summary>
    private void RaiseImportErrorForObject(SeverityLevel severity, string message, ImportContext context)
    {
        if (context != null)
        {
            RaiseImportErrorEvent(severity, new ImportRecordException(message, null, context.GetName()));
        }
        else
        {
            RaiseImportErrorEvent(severity, new ImportRecordException(message));
        }
    }

    /// <summary>
    /// context is required and throws when null; relatedContext is optional and becomes a null
    /// second name.
    /// </summary>
    private void RaiseRelatedImportError(SeverityLevel severity, string message, ImportContext context, ImportContext relatedContext)
    {
        if (context == null)
        {
            throw new ArgumentNullException(FormatStrings.GetString(1048369473));
        }

        if (relatedContext != null)
        {
            RaiseImportErrorEvent(severity, new ImportRecordException(message, context.GetName(), relatedContext.GetName()));
        }
        else
        {
            RaiseImportErrorEvent(severity, new ImportRecordException(message, context.GetName(), null));
        }
    }

    /// <summary>
    /// Same contract as RaiseRelatedImportError, but raises a StoreException instead of an
    /// ImportRecordException.
    /// </summary>
    private void RaiseRelatedImportWarning(SeverityLevel severity, string message, ImportContext context, ImportContext relatedContext)
    {
        if (context == null)
        {
            throw new ArgumentNullException(FormatStrings.GetString(1048369482));
        }

        if (relatedContext != null)
        {
            RaiseImportErrorEvent(severity, new StoreException(message, context.GetName(), relatedContext.GetName()));
        }
        else
        {
            RaiseImportErrorEvent(severity, new StoreException(message, context.GetName(), null));
        }
    }

    private void RaiseErrorMessage(SeverityLevel severity, string message)
    {
        RaiseImportErrorEvent(severity, new ImportMessageException(message));
    }

    /// <summary>
    /// The key is the error id plus the context name when a context is given; a key already in
    /// ReportedErrors stops the event from being raised again.
    /// </summary>
    private void RaiseUniqueError(SeverityLevel severity, int errId, ImportContext context)
    {
        PermissionKey permissionError = null;
        if (context != null)
        {
            permissionError = new PermissionKey(errId, context.GetName());
        }
        else
        {
            permissionError = new PermissionKey(errId);
        }

        if (ReportedErrors.Contains(permissionError))
        {
            return;
        }

        ReportedErrors.Add(permissionError);
        RaiseImportErrorEvent(severity, permissionError);
    }

    /// <summary>
    /// Keeps one error per key in ReportedObjectErrors. A repeat is raised again only when the
    /// stored error has no second text and the new one has, and the new one then replaces it; every
    /// other repeat is dropped.
    /// </summary>
    private void RaiseUniqueObjectError(SeverityLevel severity, PendingObjectEntry objectEntry, ObjectId objectId, ImportContext context)
    {
        ObjectReferenceException objectError = null;
        if (context != null)
        {
            objectError = new ObjectReferenceException(objectEntry.GetObjectId(), objectId, objectEntry.GetScope(), objectEntry.GetLabel(), context.GetName());
        }
        else
        {
            objectError = new ObjectReferenceException(objectEntry.GetObjectId(), objectId, objectEntry.GetScope(), objectEntry.GetLabel());
        }

        if (ReportedObjectErrors.TryGetValue(objectError, out var existingObjectError))
        {
            if (string.IsNullOrEmpty(existingObjectError.GetSecondText()) && !string.IsNullOrEmpty(objectError.GetSecondText()))
            {
                ReportedObjectErrors[objectError] = objectError;
            }
            else
            {
                return;
            }
        }
        else
        {
            ReportedObjectErrors.Add(objectError, objectError);
        }

        RaiseImportErrorEvent(severity, objectError);
    }

    /// <summary>
    /// Invariant-culture text of the form "&lt;scope key&gt; &lt;Id&gt; (&lt;Type&gt;)", used in
    /// trace messages such as the one in WriteSecurableObjects.
    /// </summary>
    internal static string FormatObjectId(ObjectId objectId)
    {
        return string.Format(CultureInfo.InvariantCulture, "{0} {1} ({2})", FormatScopeKey(objectId), objectId.Id, objectId.Type);
    }

    /// <summary>
    /// Formats as "&lt;MajorId&gt; &lt;MinorId&gt; (&lt;Type&gt;)" in the invariant culture.
    /// </summary>
    internal static string FormatObjectId(SecurableObjectId securableObjectId)
    {
        return string.Format(CultureInfo.InvariantCulture, "{0} {1} ({2})", securableObjectId.MajorId, securableObjectId.MinorId, securableObjectId.Type);
    }

    /// <summary>
    /// Applies server-level ACLs to each server permission scope, remapping the permissions from
    /// SERVER to that scope.
    /// </summary>
    private void WriteServerAcls<T>(T acls, ConfRepACLType aclType, int objectId, ConfRepObjectIdCache idCache, global::ImportContext importContext) where T : ICollection<global::AclEntry>
    {
        foreach (var scope in ServerPermissionScopes)
        {
            int? parentId = objectId;
            // The DATABASE scope gets a null parent; every other scope is parented to objectId.
            if (scope == (SecurableTarget)PermissionClass.DATABASE)
            {
                parentId = null;
            }

            // The scope id is fetched or written before the null check, so scope rows exist even
            // when there are no ACLs.
            int scopeId = idCache.GetOrWriteId(parentId, scope);
            if (acls == null)
            {
                continue;
            }

            // The remapped set is both written through the import context and added to the cache
            // under the same scope id.
            var remappedAcls = RemapPermissions(acls, (SecurableTarget)PermissionClass.SERVER, scope);
            importContext.WriteAcls(new KeyValuePair<int, ICollection<global::AclEntry>>(scopeId, remappedAcls), aclType, true);
            idCache.AddAcls(scopeId, remappedAcls, aclType);
        }
    }

    /// <summary>
    /// Same pattern for database scopes; every scope is parented to objectId.
    /// </summary>
    private void WriteDatabaseAcls<T>(T acls, ConfRepACLType aclType, int objectId, ConfRepObjectIdCache idCache, global::ImportContext importContext) where T : ICollection<global::AclEntry>
    {
        foreach (var scope in DatabasePermissionScopes)
        {
            int scopeId = idCache.GetOrWriteId(objectId, scope);
            if (acls == null)
            {
                continue;
            }

            var remappedAcls = RemapPermissions(acls, (SecurableTarget)PermissionClass.DATABASE, scope);
            importContext.WriteAcls(new KeyValuePair<int, ICollection<global::AclEntry>>(scopeId, remappedAcls), aclType, true);
            idCache.AddAcls(scopeId, remappedAcls, aclType);
        }
    }

    /// <summary>
    /// Same pattern for schema scopes, remapped from SCHEMA.
    /// </summary>
    private void WriteSchemaAcls<T>(T acls, ConfRepACLType aclType, int objectId, ConfRepObjectIdCache idCache, global::ImportContext importContext) where T : ICollection<global::AclEntry>
    {
        foreach (var scope in SchemaPermissionScopes)
        {
            int scopeId = idCache.GetOrWriteId(objectId, scope);
            if (acls == null)
            {
                continue;
            }

            var remappedAcls = RemapPermissions(acls, (SecurableTarget)PermissionClass.SCHEMA, scope);
            importContext.WriteAcls(new KeyValuePair<int, ICollection<global::AclEntry>>(scopeId, remappedAcls), aclType, true);
            idCache.AddAcls(scopeId, remappedAcls, aclType);
        }
    }

    /// <summary>
    /// Registers objectId under its own subclass target, then caches the remapped ACLs for it.
    /// </summary>
    private void WriteSubClassAcls<T>(T acls, ConfRepACLType aclType, int objectId, ConfRepObjectIdCache idCache, global::ImportContext importContext, SecurableTarget target) where T : ICollection<global::AclEntry>
    {
        SecurableSubClasses subClass = PermissionClassRegistry.ToSubClass(target);
        idCache.AddId(objectId, objectId, (SecurableTarget)subClass);
        if (acls != null)
        {
            var remappedAcls = RemapPermissions(acls, target, (SecurableTarget)subClass);
            idCache.AddAcls(objectId, remappedAcls, aclType);
            // ACLs of type InheritedFromTableOrViewOrTvf stay in the cache only and are not
            // written through the import context.
            if (aclType == ConfRepACLType.InheritedFromTableOrViewOrTvf)
            {
                return;
            }

            importContext.WriteAcls(new KeyValuePair<int, ICollection<global::AclEntry>>(objectId, remappedAcls), aclType, true);
        }
    }

    private static void WriteObjectPermissions(ExclusionSet exclusions, IReadOnlySitSecurableObject sitDbObject, SecurableTarget target, int? ownerId, ObjectIdPair idPair, WriteResult writeResult)
    {
        exclusions.RecordPermissionWrite(sitDbObject.ObjectId, sitDbObject.SecurableId, sitDbObject.ParentId, target, sitDbObject.Name, sitDbObject.Path, ownerId, idPair, writeResult);
    }

    /// <summary>
    /// Uses the object's own Owner as the owner id; this is the overload WriteSecurableObjects
    /// calls.
    /// </summary>
    private static void WriteObjectPermissions(ExclusionSet exclusions, IReadOnlySitSecurableObject sitDbObject, SecurableTarget target, ObjectIdPair idPair, WriteResult writeResult)
    {
        WriteObjectPermissions(exclusions, sitDbObject, target, sitDbObject.Owner, idPair, writeResult);
    }

    /// <summary>
    /// Writes the principal, then keeps a node for it under both the principal key
    /// (snapshot.EntriesByKey) and the written id (PrincipalNodesById). SetRetryCount stores the
    /// written id, which WriteEffectiveMemberships later reads back with GetRetryCount; the token
    /// is the written object's GUID.
    /// </summary>
    private void RegisterPrincipal(NamedObject principal, bool enabled, ref ImportSnapshot snapshot)
    {
        IConfRepObjectValue2 confRepObjectValue = ObjectBuilder.BuildNamedObject(principal, null, ImportSequence);
        int principalId = ConfRepWriter.Write(confRepObjectValue, ImportSequence);
        var principalNode = new SessionToken(enabled);
        principalNode.SetRetryCount(principalId);
        principalNode.SetToken(new Guid(((IConfRepObject)confRepObjectValue.ConfRepObject).ObjectGUID));
        snapshot.EntriesByKey.Add(principal, principalNode);
        PrincipalNodesById.Add(principalId, principalNode);
    }

    /// <summary>
    /// Links an enabled principal to its membership targets, then adds fallback links depending on
    /// whether the effective set grants the database permission. Disabled principals get no links.
    /// </summary>
    private void WriteEffectiveMemberships(int principalId, ref ImportContext2 context)
    {
        var principalNode = PrincipalNodesById[principalId];
        if (!principalNode.GetEnabled())
        {
            return;
        }

        bool isGroup = context.groupIds.Contains(principalId);
        bool isObject = context.objectIds.Contains(principalId);
        // effectiveIds is the principal itself plus everything it is effectively a member of, and
        // also classIds when the principal is listed in ExtendedMemberIds.
        ICollection<int> memberOfIds = membershipBag.ComputeEffectiveMemberOf(principalNode.GetRetryCount(), false);
        var effectiveIds = new HashSet<int>();
        effectiveIds.Add(principalNode.GetRetryCount());
        effectiveIds.UnionWith(memberOfIds);
        if (ExtendedMemberIds.Contains(principalNode.GetRetryCount()))
        {
            effectiveIds.UnionWith(context.classIds);
        }

        bool isRoleOrContainer = context.roleIds.Contains(principalId) || context.containerIds.Contains(principalId);

        // Direct membership links are written only when the principal or the parent is a group.
        // Each parent id must already be in PrincipalNodesById.
        foreach (int memberOfId in memberOfIds)
        {
            var memberOfNode = PrincipalNodesById[memberOfId];
            if (isGroup || context.groupIds.Contains(memberOfId))
            {
                ConfRepWriter.WriteEffectiveMembership(principalNode.GetToken(), memberOfNode.GetToken());
            }
        }

        // Non-group principals are also linked to any parent found in GroupsById.
        if (!isGroup && context.GroupsById.Count > 0)
        {
            foreach (int memberOfId in memberOfIds)
            {
                if (context.GroupsById.TryGetValue(memberOfId, out var groupNode))
                {
                    ConfRepWriter.WriteEffectiveMembership(principalNode.GetToken(), groupNode.GetToken());
                }
            }
        }

        if (isGroup)
        {
            ConfRepWriter.WriteEffectiveMembership(principalNode.GetToken(), ApplicationRolePrincipal.GetToken());
        }

        // In a RESTRICTED_USER database, the RestrictedAccess link is written only when no
        // effective id is pending.
        if (context.Source.GetDatabase().UserAccess == DbUserAccess.RESTRICTED_USER)
        {
            bool hasPendingMembership = false;
            foreach (int effectiveId in effectiveIds)
            {
                if (context.pendingIds.Contains(effectiveId))
                {
                    hasPendingMembership = true;
                    break;
                }
            }

            if (!hasPendingMembership)
            {
                ConfRepWriter.WriteEffectiveMembership(principalNode.GetToken(), context.EntriesByKey[NamedObject.RestrictedAccess].GetToken());
            }
        }

        // The CertificatePrincipal link is skipped if any effective id is in removedIds.
        bool hasRemovedMembership = false;
        foreach (int effectiveId in effectiveIds)
        {
            if (context.removedIds.Contains(effectiveId))
            {
                hasRemovedMembership = true;
                break;
            }
        }

        if (!hasRemovedMembership)
        {
            ConfRepWriter.WriteEffectiveMembership(principalNode.GetToken(), CertificatePrincipal.GetToken());
        }

        var grantedBits = context.Options.ResolvePermissions(effectiveIds);
        // When the database permission is missing, first try adding the default id and orderedIds.
        // If that grants it, link only the new ids and return, which skips the endpoint and
        // containment checks below.
        if (!HasDatabasePermission(grantedBits, permissionResolver))
        {
            if ((!isGroup || isObject) && context.DefaultId.HasValue)
            {
                var candidateIds = new HashSet<int>(effectiveIds);
                candidateIds.Add(context.DefaultId.Value);
                candidateIds.UnionWith(context.orderedIds);
                var candidateBits = context.Options.ResolvePermissions(candidateIds);
                if (HasDatabasePermission(candidateBits, permissionResolver))
                {
                    // Roles, containers and objects get the DatabaseOwner entry's id in place of
                    // the default id. Example: effective {5,9}, default 3, ordered {4}, owner 2
                    // gives {5,9,4,2}, so links go to 4 and 2.
                    if (isRoleOrContainer || isObject)
                    {
                        candidateIds.Remove(context.DefaultId.Value);
                        candidateIds.Add(context.EntriesByKey[NamedObject.DatabaseOwner].GetRetryCount());
                    }

                    candidateIds.ExceptWith(effectiveIds);
                    foreach (int candidateId in candidateIds)
                    {
                        ConfRepWriter.WriteEffectiveMembership(principalNode.GetToken(), PrincipalNodesById[candidateId].GetToken());
                    }

                    return;
                }
            }

            // Otherwise a system database adds the Alter, Control and Group links. An object adds
            // them as well, so in a system database those links can be written twice.
            if (IsSystemDatabase(context.Source.GetDatabase()))
            {
                ConfRepWriter.WriteEffectiveMembership(principalNode.GetToken(), AlterNode.GetToken());
                ConfRepWriter.WriteEffectiveMembership(principalNode.GetToken(), ControlNode.GetToken());
                ConfRepWriter.WriteEffectiveMembership(principalNode.GetToken(), GroupPrincipal.GetToken());
            }

            if (isObject)
            {
                ConfRepWriter.WriteEffectiveMembership(principalNode.GetToken(), AlterNode.GetToken());
                ConfRepWriter.WriteEffectiveMembership(principalNode.GetToken(), ControlNode.GetToken());
                ConfRepWriter.WriteEffectiveMembership(principalNode.GetToken(), GroupPrincipal.GetToken());
            }
            else
            {
                ConfRepWriter.WriteEffectiveMembership(principalNode.GetToken(), context.EntriesByKey[NamedObject.DefaultAccess].GetToken());
            }
        }

        // Objects whose mapped object permissions lack the endpoint permission in every set are
        // linked to DatabaseUser, Control and Group.
        if (isObject && !HasEndpointPermission(MapObjectPermissions(ObjectRecords.Values, effectiveIds), permissionResolver))
        {
            ConfRepWriter.WriteEffectiveMembership(principalNode.GetToken(), DatabaseUserPrincipal.GetToken());
            ConfRepWriter.WriteEffectiveMembership(principalNode.GetToken(), ControlNode.GetToken());
            ConfRepWriter.WriteEffectiveMembership(principalNode.GetToken(), GroupPrincipal.GetToken());
        }

        // Objects in a source that IsContainedObject rejects are linked to Alter, Control and
        // Group.
        if (isObject && !IsContainedObject(context.Source))
        {
            ConfRepWriter.WriteEffectiveMembership(principalNode.GetToken(), AlterNode.GetToken());
            ConfRepWriter.WriteEffectiveMembership(principalNode.GetToken(), ControlNode.GetToken());
            ConfRepWriter.WriteEffectiveMembership(principalNode.GetToken(), GroupPrincipal.GetToken());
        }
    }
}
