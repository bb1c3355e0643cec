/*
 * Turns imported permission data into access-control entries and registers principal and securable
 * nodes. BuildAclPermissions masks ACL entries per table kind through FilterPermissionsByAcl and
 * ApplyPermissionMask. BuildObjectGrants turns raw Permission records into sorted, merged entries
 * per securable key, then widens them with implied bits. The ResolveNode overloads fill the
 * principal, object and securable-id dictionaries and PrincipalNodesById, and the
 * IsAlreadyImported overloads check those same maps and report duplicates. ResolveGrants and
 * CreateGroupNode swap raw ids for node ids, and WriteEffectiveMemberships writes each enabled
 * node's membership edges.
 */
using Ellavan.Common.SitLib.Upload.DataBase;
using Ellavan.Common.SitLib.Upload.DataBase.ConfRep;
using Ellavan.Common.SitLib.Upload.DataBase.SRSConfigurationReporting;
using Ellavan.Common.SitLib.Upload.Importer;
using Ellavan.Common.SitLib.Upload.Importer.Common;
using Ellavan.SQLA.Sit.ObjectModel;
using Ellavan.SQLA.Sit.Upload.DataBase.ConfRep;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

internal partial class ImportTypes : CommonImporter
{
	/// <summary>
	/// Builds a map from ACL type to target to entries, one target at a time from GetTableKinds,
	/// each with its own trimmed mask. FilterPermissionsByAcl returns a key for every ACL type in
	/// acl, so every type gets every target, sometimes with an empty collection. byTarget.Add
	/// throws if GetTableKinds yields the same target twice.
	/// </summary>
	private IDictionary<ConfRepACLType, IDictionary<SecurableTarget, ICollection<global::AclEntry>>> BuildAclPermissions<T>(IDictionary<ConfRepACLType, T> acl) where T : ICollection<global::AclEntry>
	{
		var result = new Dictionary<ConfRepACLType, IDictionary<SecurableTarget, ICollection<global::AclEntry>>>();
		var targets = new List<SecurableTarget>();
		targets.AddRange(PermissionClassRegistry.GetTableKinds());
		foreach(SecurableTarget target in targets)
		{
			// FilterPermissionsByAcl builds new lists on each call, so no entry collection is
			// shared between targets.
			foreach(KeyValuePair<ConfRepACLType, ICollection<global::AclEntry>> pair in FilterPermissionsByAcl(acl, permissionResolver.GetTrimmedPermission(target, FormatStrings.Get(1048354881))))
			{
				IDictionary<SecurableTarget, ICollection<global::AclEntry>> byTarget;
				if(!result.TryGetValue(pair.Key, out byTarget))
				{
					byTarget = new Dictionary<SecurableTarget, ICollection<global::AclEntry>>();
					result.Add(pair.Key, byTarget);
				}
				byTarget.Add(target, pair.Value);
			}
		}
		return result;
	}

	/// <summary>
	/// The server bits are fetched once per call and used for every entry. Each ACL type in acl is
	/// written to the result even when all its entries drop out, giving an empty list. Entries for
	/// which ApplyPermissionMask returns null are dropped.
	/// </summary>
	private IDictionary<ConfRepACLType, ICollection<global::AclEntry>> FilterPermissionsByAcl<T>(IDictionary<ConfRepACLType, T> acl, BitSet mask) where T : ICollection<global::AclEntry>
	{
		BitSet serverBits = permissionResolver.GetTrimmedPermission((SecurableTarget)PermissionClass.SERVER, FormatStrings.Get(1048369898));
		var result = new Dictionary<ConfRepACLType, ICollection<global::AclEntry>>();
		foreach(KeyValuePair<ConfRepACLType, T> pair in acl)
		{
			var entries = new List<global::AclEntry>();
			foreach(global::AclEntry entry in pair.Value)
			{
				global::AclEntry masked = ApplyPermissionMask(entry, serverBits, mask);
				if(masked != null)
					entries.Add(masked);
			}
			result[pair.Key] = entries;
		}
		return result;
	}

	/// <summary>
	/// Tests each of the three bit sets (grant, grant-with-option, deny) for overlap with
	/// serverBits. An overlapping slot is replaced whole by mask, and every other slot stays empty.
	/// Example: grant overlaps and deny does not, giving {mask, Empty, Empty}. Returns null when
	/// nothing overlaps. Principal and grantor ids are kept, and the three-slot array carries no
	/// revoke bits.
	/// </summary>
	private static global::AclEntry ApplyPermissionMask(global::AclEntry entry, BitSet serverBits, BitSet mask)
	{
		BitSet[] bits = new BitSet[] { BitSet.Empty, BitSet.Empty, BitSet.Empty };
		bool changed = false;
		if((entry.GetGrantValue().GetGrantBits() & serverBits) != BitSet.Empty)
		{
			bits[0] = mask;
			changed = true;
		}
		if((entry.GetGrantValue().GetGrantWithOptionBits() & serverBits) != BitSet.Empty)
		{
			bits[1] = mask;
			changed = true;
		}
		if((entry.GetGrantValue().GetDenyBits() & serverBits) != BitSet.Empty)
		{
			bits[2] = mask;
			changed = true;
		}
		if(changed)
			return new global::AclEntry(entry.GetPrincipalId(), new SettingsSource(entry.GetGrantValue().GetGrantorId(), bits));
		return null;
	}

	/// <summary>
	/// Replaces each entry's principal and grantor ids with the GetRetryCount value of their nodes
	/// and keeps the three bit sets. An unknown id gets a new group node that is stored in nodes
	/// under the raw id, so later entries with that id reuse it.
	/// </summary>
	private ICollection<global::AclEntry> ResolveGrants(ICollection<global::AclEntry> entries, IDictionary<int, SessionToken> nodes)
	{
		var result = new List<global::AclEntry>();
		foreach(global::AclEntry entry in entries)
		{
			SessionToken grantee;
			if(!nodes.TryGetValue(entry.GetPrincipalId(), out grantee))
			{
				grantee = CreateGroupNode(entry.GetPrincipalId());
				nodes.Add(entry.GetPrincipalId(), grantee);
			}
			SessionToken grantor;
			// The grantor is looked up after the grantee is added, so when both ids are equal the
			// node just created is found and no second one is written.
			if(!nodes.TryGetValue(entry.GetGrantValue().GetGrantorId(), out grantor))
			{
				grantor = CreateGroupNode(entry.GetGrantValue().GetGrantorId());
				nodes.Add(entry.GetGrantValue().GetGrantorId(), grantor);
			}
			result.Add(new global::AclEntry(grantee.GetRetryCount(), new SettingsSource(grantor.GetRetryCount(), new BitSet[] { entry.GetGrantValue().GetGrantBits(), entry.GetGrantValue().GetGrantWithOptionBits(), entry.GetGrantValue().GetDenyBits() })));
		}
		return result;
	}

	/// <summary>
	/// Writes a numbered object built from id and keys the new node by the id the writer returns,
	/// not by the input id. The GUID comes from the built object. PrincipalNodesById.Add throws if
	/// that written id is already registered.
	/// </summary>
	private SessionToken CreateGroupNode(int id)
	{
		ConfRepObjectValue2 value = ObjectBuilder.BuildNumberedObject(id, ImportSequence);
		int writtenId = ConfRepWriter.Write(value, ImportSequence);
		var node = new SessionToken(writtenId, new Guid(((IConfRepObject)value.ConfRepObject).ObjectGUID));
		PrincipalNodesById.Add(writtenId, node);
		return node;
	}

	/// <summary>
	/// The first pass groups permissions by securable key and merges them. The second pass replaces
	/// every bit set with its implied bits for the key's target.
	/// </summary>
	private IDictionary<SecurableKey, List<global::AclEntry>> BuildObjectGrants(IEnumerable<Permission> permissions, IDictionary<int, SessionToken> principals, IDictionary<SecurableObjectId, SecurableKey> securables, ImportContext context)
	{
		var grants = new Dictionary<SecurableKey, List<global::AclEntry>>();
		var comparer = new ItemComparer();
		// An empty string is used when there is no context; it only fills message arguments.
		string contextText = string.Empty;
		if(context != null)
			contextText = context.GetDescription();
		foreach(Permission permission in permissions)
		{
			SecurableKey key;
			if(!securables.TryGetValue(permission.Object, out key))
			{
				string message = string.Format(CultureInfo.InvariantCulture, FormatStrings.Get(1048369884), FormatObjectId(permission.Object), contextText);
				// An unknown securable is skipped. It is logged at verbose level when its major id
				// is negative and at information level otherwise.
				if(HasNegativeMajorId(permission.Object))
					trace.TraceVerbose(message);
				else
					trace.TraceInformation(message);
				continue;
			}
			// REVOKE is accepted only for targets in GetObjectKinds; for any other target the
			// whole call throws.
			if(permission.State == PermissionState.REVOKE && !PermissionClassRegistry.GetObjectKinds().Contains(key.GetTarget()))
				throw new ArgumentOutOfRangeException(FormatStrings.Get(1048357934), permission.State, key.GetTarget().ToString());
			BitSet bits;
			// For an unresolvable permission type, OBJECT-class targets are only logged and
			// skipped. Other classes raise an import error but processing still goes on.
			if(!permissionResolver.TryGetTrimmedPermission(key.GetTarget(), permission.PermType, out bits))
			{
				if(key.GetTarget().GetPermissionClass() == PermissionClass.OBJECT)
				{
					trace.TraceInformation(FormatStrings.Get(1048369819), new object[] { permission.PermType, FormatObjectId(permission.Object), contextText });
					continue;
				}
				trace.TraceError(FormatStrings.Get(1048369710), new object[] { permission.PermType, FormatObjectId(permission.Object), contextText });
				RaiseImportError(SeverityLevel.Error, context);
				continue;
			}
			// The list is created before the principals are checked, so a key can keep an empty
			// list if its grantor or grantee is missing.
			List<global::AclEntry> entries;
			if(!grants.TryGetValue(key, out entries))
			{
				entries = new List<global::AclEntry>();
				grants.Add(key, entries);
			}
			SessionToken grantor, grantee;
			// A missing grantor is reported first, and the grantee is then not checked for that
			// permission.
			if(!principals.TryGetValue(permission.Grantor, out grantor))
			{
				trace.TraceError(FormatStrings.Get(1048370136), new object[] { permission.Grantor, FormatObjectId(permission.Object), contextText });
				RaiseUniqueError(SeverityLevel.Error, permission.Grantor, context);
			}
			else if(!principals.TryGetValue(permission.Grantee, out grantee))
			{
				trace.TraceError(FormatStrings.Get(1048370005), new object[] { permission.Grantee, FormatObjectId(permission.Object), contextText });
				RaiseUniqueError(SeverityLevel.Error, permission.Grantee, context);
			}
			else
			{
				var value = new SettingsSource(grantor.GetRetryCount(), permission.State, bits);
				var entry = new global::AclEntry(grantee.GetRetryCount(), value);
				// Entries stay sorted by ItemComparer. A negative result is the complement of the
				// insertion point (for example -3 means insert at 2). A match merges by OR-ing all
				// four bit sets and keeps the grantor of the newer permission.
				int index = entries.BinarySearch(entry, comparer);
				if(index < 0)
				{
					entries.Insert(~index, entry);
				}
				else
				{
					global::AclEntry existing = entries[index];
					var merged = new SettingsSource(grantor.GetRetryCount(), new BitSet[]
					{
						existing.GetGrantValue().GetGrantBits() | value.GetGrantBits(),
						existing.GetGrantValue().GetGrantWithOptionBits() | value.GetGrantWithOptionBits(),
						existing.GetGrantValue().GetDenyBits() | value.GetDenyBits(),
						existing.GetGrantValue().GetRevokeBits() | value.GetRevokeBits()
					});
					entries[index] = new global::AclEntry(grantee.GetRetryCount(), merged);
				}
			}
		}
		// Implied entries go into a separate list and are then copied back, because changing
		// pair.Value while it is being enumerated would throw.
		foreach(KeyValuePair<SecurableKey, List<global::AclEntry>> pair in grants)
		{
			var implied = new List<global::AclEntry>();
			foreach(global::AclEntry entry in pair.Value)
			{
				var expanded = new global::AclEntry(entry.GetPrincipalId(), new SettingsSource(entry.GetGrantValue().GetGrantorId(), new BitSet[]
				{
					permissionResolver.ImpliedBits(pair.Key.GetTarget(), entry.GetGrantValue().GetGrantBits()),
					permissionResolver.ImpliedBits(pair.Key.GetTarget(), entry.GetGrantValue().GetGrantWithOptionBits()),
					permissionResolver.ImpliedBits(pair.Key.GetTarget(), entry.GetGrantValue().GetDenyBits()),
					permissionResolver.ImpliedBits(pair.Key.GetTarget(), entry.GetGrantValue().GetRevokeBits())
				}));
				implied.Add(expanded);
			}
			pair.Value.Clear();
			pair.Value.AddRange(implied);
		}
		return grants;
	}

	/// <summary>
	/// Both checks always run, so an id found in both maps is reported twice.
	/// </summary>
	private bool IsAlreadyImported(ObjectId objectId, ImportContext context, IDictionary<int, SessionToken> principals, IDictionary<ObjectId, SecurableKey> objects)
	{
		bool found = false;
		if(IsAlreadyImported(objectId, context, principals))
			found = true;
		if(IsAlreadyImported(objectId, context, objects))
			found = true;
		return found;
	}

	internal static string FormatScopeKey(ObjectId objectId)
	{
		return string.Format(FormatStrings.Get(1048369382), objectId.DbScope, objectId.ObjectScope);
	}

	/// <summary>
	/// With a context, the context description is logged and a context error is raised. Without
	/// one, a schema-violation event is raised instead.
	/// </summary>
	private void ReportObjectError(ObjectId objectId, ImportContext context)
	{
		if(context != null)
		{
			trace.TraceError(FormatStrings.Get(1048369363), new object[] { FormatObjectId(objectId), context.GetDescription() });
			RaiseImportErrorWithContext(SeverityLevel.Error, context);
			return;
		}
		trace.TraceError(FormatStrings.Get(1048369315), new object[] { FormatObjectId(objectId) });
		RaiseSchemaViolationImportErrorEvent(SeverityLevel.Error);
	}

	/// <summary>
	/// Principals are keyed by Id alone, so any ObjectId with the same Id counts as a match
	/// whatever its scopes.
	/// </summary>
	private bool IsAlreadyImported(ObjectId objectId, ImportContext context, IDictionary<int, SessionToken> principals)
	{
		bool found = false;
		if(principals.ContainsKey(objectId.Id))
		{
			ReportObjectError(objectId, context);
			found = true;
		}
		return found;
	}

	private bool IsAlreadyImported(ObjectId objectId, ImportContext context, IDictionary<ObjectId, SecurableKey> objects)
	{
		bool found = false;
		if(objects.ContainsKey(objectId))
		{
			ReportObjectError(objectId, context);
			found = true;
		}
		return found;
	}

	/// <summary>
	/// context is dereferenced on a match, so it must be non-null whenever the id has already been
	/// processed.
	/// </summary>
	private bool IsAlreadyImported(ObjectId objectId, ImportContext context, ExclusionSet exclusions)
	{
		bool found = false;
		if(exclusions.IsProcessed(objectId))
		{
			trace.TraceError(FormatStrings.Get(1048369282), new object[] { FormatObjectId(objectId), context.GetDescription() });
			RaiseImportErrorWithContext(SeverityLevel.Error, context);
			found = true;
		}
		return found;
	}

	/// <summary>
	/// When the parent is in the set, a non-null child is added too and true is returned. A child
	/// checked after its parent therefore inherits containment.
	/// </summary>
	private static bool TrackParentIfContained(ObjectId childId, ObjectId parentId, HashSet<ObjectId> contained)
	{
		bool isContained = false;
		if(contained.Contains(parentId))
		{
			if(childId != null && !contained.Contains(childId))
				contained.Add(childId);
			isContained = true;
		}
		return isContained;
	}

	private SessionToken ResolveNode(IReadOnlySitSecurableObject securableObject, SecurableTarget target, int nodeId, Guid token, bool enabled, IDictionary<int, SessionToken> principals, IDictionary<ObjectId, SecurableKey> objects, IDictionary<SecurableObjectId, SecurableKey> securables)
	{
		return ResolveNode(securableObject.ObjectId, securableObject.ParentId, securableObject.SecurableId, target, securableObject.Owner, nodeId, token, enabled, principals, objects, securables);
	}

	/// <summary>
	/// The principal is registered before the securable key. If that Add throws on a duplicate, the
	/// securable dictionaries stay unchanged.
	/// </summary>
	private SessionToken ResolveNode(ObjectId objectId, ObjectId parentId, SecurableObjectId securableId, SecurableTarget target, int? owner, int nodeId, Guid token, bool enabled, IDictionary<int, SessionToken> principals, IDictionary<ObjectId, SecurableKey> objects, IDictionary<SecurableObjectId, SecurableKey> securables)
	{
		SessionToken node = ResolveNode(objectId, nodeId, token, enabled, principals);
		ResolveNode(objectId, parentId, securableId, target, owner, nodeId, objects, securables);
		return node;
	}

	/// <summary>
	/// principals is keyed by objectId.Id, while PrincipalNodesById is keyed by nodeId, the value
	/// passed to SetRetryCount. Both Add calls throw on a duplicate key.
	/// </summary>
	private SessionToken ResolveNode(ObjectId objectId, int nodeId, Guid token, bool enabled, IDictionary<int, SessionToken> principals)
	{
		var node = new SessionToken(objectId.Id, enabled);
		node.SetRetryCount(nodeId);
		node.SetToken(token);
		principals.Add(objectId.Id, node);
		PrincipalNodesById.Add(nodeId, node);
		return node;
	}

	private SecurableKey ResolveNode(IReadOnlySitSecurableObject securableObject, SecurableTarget target, int nodeId, IDictionary<ObjectId, SecurableKey> objects, IDictionary<SecurableObjectId, SecurableKey> securables)
	{
		return ResolveNode(securableObject.ObjectId, securableObject.ParentId, securableObject.SecurableId, target, securableObject.Owner, nodeId, objects, securables);
	}

	/// <summary>
	/// The same key goes into both maps, and either Add throws on a duplicate, so a repeated
	/// ObjectId or SecurableObjectId fails here.
	/// </summary>
	private SecurableKey ResolveNode(ObjectId objectId, ObjectId parentId, SecurableObjectId securableId, SecurableTarget target, int? owner, int nodeId, IDictionary<ObjectId, SecurableKey> objects, IDictionary<SecurableObjectId, SecurableKey> securables)
	{
		var key = new SecurableKey(objectId, securableId, target, parentId, owner);
		key.SetNodeId(nodeId);
		objects.Add(objectId, key);
		securables.Add(securableId, key);
		return key;
	}

	private static bool IsAdminServerRole(ServerRole role)
	{
		// This is a case-sensitive ordinal comparison; IsAdminRole compares against the same
		// string.
		return role.Name == FormatStrings.Get(1048370824);
	}

	private static bool IsSystemDatabase(IReadOnlyDatabase database)
	{
		return database.Name == FormatStrings.Get(1048362862);
	}

	private static bool IsProtectedDatabase(IReadOnlyDatabase database)
	{
		// The first name is the one IsSystemDatabase checks, so every system database also counts
		// as protected.
		return database.Name == FormatStrings.Get(1048362862)
			|| database.Name == FormatStrings.Get(1048362826)
			|| database.Name == FormatStrings.Get(1048362845);
	}

	private static bool IsAdminRole(Role role)
	{
		return role.Name == FormatStrings.Get(1048370824);
	}

	private static bool IsPublicServerRole(ServerRole role)
	{
		return role.Name == DefaultTemplateCatalog.FirstTemplate.GetName();
	}

	private static bool IsSecurityAdminServerRole(ServerRole role)
	{
		return role.Name == DefaultTemplateCatalog.SecondTemplate.GetName();
	}

	private bool IsContainedObject(ImportContext context)
	{
		// With IncludeSystemObjects off, the result is always false. A null Containment is not
		// equal to NONE, so it counts as contained.
		if(IncludeSystemObjects)
		{
			Containment? containment = context.GetDatabase().Containment;
			return containment != Containment.NONE;
		}
		return false;
	}

	private bool IsGroupPrincipal(WsPrincipal principal)
	{
		return principal.PrincipalType == WsPrincipalType.Group;
	}

	private void LoadSqlPermissionTexts(string key, SecurableTarget target)
	{
		// Results are cached by key. The key is recorded only after a successful write, so a
		// failed load can be tried again.
		if(loadedSqlTexts.Contains(key))
			return;
		var texts = new List<SqlPermissionTextInfo>();
		foreach(KeyValuePair<string, BitSet> permission in permissionResolver.GetPermissionsFor(target))
		{
			string alias;
			// Every permission of the target must have an alias; a single missing one aborts the
			// load.
			if(!permissionResolver.TryGetAliasName(target, permission.Key, out alias))
				throw new InvalidOperationException();
			texts.Add(new SqlPermissionTextInfo(alias, permission.Key, permission.Value.ToArray()));
		}
		ConfRepWriter.FillSqlPermissionTexts(texts, ImportSequence, key);
		loadedSqlTexts.Add(key);
	}

	private void WriteEffectiveMemberships(int nodeId)
	{
		// Throws if nodeId is not registered, and returns early for disabled nodes.
		SessionToken node = PrincipalNodesById[nodeId];
		if(!node.GetEnabled())
			return;
		ICollection<int> memberOf = membershipBag.ComputeEffectiveMemberOf(node.GetRetryCount(), false);
		var effective = new HashSet<int>();
		effective.Add(node.GetRetryCount());
		effective.UnionWith(memberOf);
		// effective holds the node itself plus its computed memberships, and also ImportedIds when
		// the node is in ExtendedMemberIds.
		if(ExtendedMemberIds.Contains(node.GetRetryCount()))
			effective.UnionWith(ImportedIds);
		foreach(int groupId in memberOf)
			ConfRepWriter.WriteEffectiveMembership(node.GetToken(), PrincipalNodesById[groupId].GetToken());
		// The ApplicationRolePrincipal edge is written for every enabled node, whatever its
		// permissions.
		ConfRepWriter.WriteEffectiveMembership(node.GetToken(), ApplicationRolePrincipal.GetToken());

		bool flagged;
		bool unmatched;
		// When nothing matches, flagged is forced to false and unmatched is set to true.
		if(HasAnyMatch(effective, ObjectFlags, out flagged))
		{
			unmatched = false;
		}
		else
		{
			unmatched = true;
			flagged = false;
		}
		bool hasServerPermission = HasServerPermission(RootSegment.GetPermissionBits(effective), permissionResolver);
		if(!hasServerPermission | flagged)
			ConfRepWriter.WriteEffectiveMembership(node.GetToken(), ServerLoginPrincipal.GetToken());
		bool hasEndpointPermission = HasEndpointPermission(MapObjectPermissions(ObjectRecords.Values, effective), permissionResolver);
		if(!hasEndpointPermission)
			ConfRepWriter.WriteEffectiveMembership(node.GetToken(), DatabaseUserPrincipal.GetToken());
		// && binds tighter than ||, so this reads ((!server | flagged) && !unmatched) ||
		// !endpoint. Example: no server permission, unmatched, endpoint permission held gives no
		// edge here, while the server-login and control edges are still written.
		if((!hasServerPermission | flagged) && !unmatched || !hasEndpointPermission)
			ConfRepWriter.WriteEffectiveMembership(node.GetToken(), GroupPrincipal.GetToken());
		// The control edge is written whenever either the server-login or the database-user
		// condition above holds.
		if(!hasServerPermission | flagged || !hasEndpointPermission)
			ConfRepWriter.WriteEffectiveMembership(node.GetToken(), ControlNode.GetToken());
	}
}
