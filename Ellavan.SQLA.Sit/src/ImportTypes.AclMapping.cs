/*
 * Builds access-control entries during import and hands them to an import context. A set of switch
 * helpers translates an ACL type to the type it takes when it is passed on from a table, schema,
 * server or database, and throws for any type that has no such translation. Each entry holds a
 * SettingsSource with three bit sets in a fixed slot order, and these helpers fill either the
 * first or the third slot. AddSchemaObjectAccess sorts the objects by their schema and parent and
 * attaches special-object entries. RemapPermissions and MapPermissionsByClass translate existing
 * entries to other target classes through the shared permissionResolver field.
 */
using Ellavan.Common.SitLib.Upload.DataBase;
using Ellavan.Common.SitLib.Upload.Importer;
using Ellavan.Common.SitLib.Upload.Importer.Common;
using Ellavan.SQLA.Sit.ObjectModel;
using Ellavan.SQLA.Sit.Upload.DataBase.ConfRep;
using Ellavan.SQLA.Sit.Upload.Importer.Permissions;
using System;
using System.Collections.Generic;
using System.Globalization;

internal partial class ImportTypes : CommonImporter
{
	/// <summary>
	/// Returns true if at least one key is present in values, and v is the OR of every matched
	/// value. For example, keys {1,2,3} with values {2:false, 3:true} give true and v=true; values
	/// {2:false} give true and v=false; no match, or empty keys, gives false and v=false.
	/// </summary>
	private static bool HasAnyMatch(ICollection<int> keys, IDictionary<int, bool> values, out bool v)
	{
		v = false;
		bool found = false;
		foreach (int key in keys)
		{
			bool entryValue;
			if (values.TryGetValue(key, out entryValue))
			{
				found = true;
				v = (v || entryValue);
			}
		}
		return found;
	}

	/// <summary>
	/// Only reports whether the resolver holds a trimmed SERVER-class permission named "View any
	/// database"; the bit set it returns is discarded.
	/// </summary>
	private bool HasServerPermission()
	{
		BitSet mv;
		return this.permissionResolver.TryGetTrimmedPermission((SecurableTarget)Ellavan.SQLA.Sit.ObjectModel.PermissionClass.SERVER, "View any database", out mv);
	}

	/// <summary>
	/// Yields one BitSet per option, in the options' enumeration order, each computed over the same
	/// ids; empty options yield an empty list.
	/// </summary>
	private ICollection<BitSet> MapObjectPermissions(ICollection<ImportOptions> options, ICollection<int> ids)
	{
		List<BitSet> result = new List<BitSet>();
		foreach (ImportOptions option in options)
		{
			result.Add(option.GetPermissions(ids));
		}
		return result;
	}

	/// <summary>
	/// Gives the ACL type a table, view or TVF entry takes when passed on: DirectPermissions
	/// becomes InheritedFromTableOrViewOrTvf and Ownership becomes
	/// OwnershipInheritedFromTableOrViewOrTvf. Types already inherited from server, database or
	/// schema pass through, as do the role and user-mapping types. The table-inherited, connect and
	/// read-only types throw, as does any value not listed.
	/// </summary>
	private static Ellavan.SQLA.Sit.Upload.DataBase.ConfRep.ConfRepACLType NormalizeAclType(Ellavan.SQLA.Sit.Upload.DataBase.ConfRep.ConfRepACLType ace)
	{
		switch (ace)
		{
		case Ellavan.SQLA.Sit.Upload.DataBase.ConfRep.ConfRepACLType.DirectPermissions:
			return Ellavan.SQLA.Sit.Upload.DataBase.ConfRep.ConfRepACLType.InheritedFromTableOrViewOrTvf;
		case Ellavan.SQLA.Sit.Upload.DataBase.ConfRep.ConfRepACLType.Ownership:
			return Ellavan.SQLA.Sit.Upload.DataBase.ConfRep.ConfRepACLType.OwnershipInheritedFromTableOrViewOrTvf;
		case Ellavan.SQLA.Sit.Upload.DataBase.ConfRep.ConfRepACLType.InheritedFromServer:
		case Ellavan.SQLA.Sit.Upload.DataBase.ConfRep.ConfRepACLType.InheritedFromDatabase:
		case Ellavan.SQLA.Sit.Upload.DataBase.ConfRep.ConfRepACLType.InheritedFromSchema:
		case Ellavan.SQLA.Sit.Upload.DataBase.ConfRep.ConfRepACLType.OwnershipInheritedFromServer:
		case Ellavan.SQLA.Sit.Upload.DataBase.ConfRep.ConfRepACLType.OwnershipInheritedFromSchema:
		case Ellavan.SQLA.Sit.Upload.DataBase.ConfRep.ConfRepACLType.DatabaseOwnership:
		case Ellavan.SQLA.Sit.Upload.DataBase.ConfRep.ConfRepACLType.PrivilegedServerRoles:
		case Ellavan.SQLA.Sit.Upload.DataBase.ConfRep.ConfRepACLType.PrivilegedDatabaseRoles:
		case Ellavan.SQLA.Sit.Upload.DataBase.ConfRep.ConfRepACLType.DbUserMapping:
			return ace;
		case Ellavan.SQLA.Sit.Upload.DataBase.ConfRep.ConfRepACLType.InheritedFromTableOrViewOrTvf:
		case Ellavan.SQLA.Sit.Upload.DataBase.ConfRep.ConfRepACLType.OwnershipInheritedFromTableOrViewOrTvf:
		case Ellavan.SQLA.Sit.Upload.DataBase.ConfRep.ConfRepACLType.ConnectServer:
		case Ellavan.SQLA.Sit.Upload.DataBase.ConfRep.ConfRepACLType.ConnectDb:
		case Ellavan.SQLA.Sit.Upload.DataBase.ConfRep.ConfRepACLType.DbReadOnlyUpdateMode:
		default:
			throw new ArgumentOutOfRangeException("ace", ace, null);
		}
	}

	/// <summary>
	/// Schema-level version of the same mapping: DirectPermissions becomes InheritedFromSchema and
	/// Ownership becomes OwnershipInheritedFromSchema. Server, database, role and mapping types
	/// pass unchanged. The schema- and table-inherited types break out of the switch and throw, and
	/// so does any value the switch does not list.
	/// </summary>
	private static Ellavan.SQLA.Sit.Upload.DataBase.ConfRep.ConfRepACLType ResolveSchemaAclType(Ellavan.SQLA.Sit.Upload.DataBase.ConfRep.ConfRepACLType odc)
	{
		switch (odc)
		{
		case Ellavan.SQLA.Sit.Upload.DataBase.ConfRep.ConfRepACLType.DirectPermissions:
			return Ellavan.SQLA.Sit.Upload.DataBase.ConfRep.ConfRepACLType.InheritedFromSchema;
		case Ellavan.SQLA.Sit.Upload.DataBase.ConfRep.ConfRepACLType.Ownership:
			return Ellavan.SQLA.Sit.Upload.DataBase.ConfRep.ConfRepACLType.OwnershipInheritedFromSchema;
		case Ellavan.SQLA.Sit.Upload.DataBase.ConfRep.ConfRepACLType.InheritedFromServer:
		case Ellavan.SQLA.Sit.Upload.DataBase.ConfRep.ConfRepACLType.InheritedFromDatabase:
		case Ellavan.SQLA.Sit.Upload.DataBase.ConfRep.ConfRepACLType.OwnershipInheritedFromServer:
		case Ellavan.SQLA.Sit.Upload.DataBase.ConfRep.ConfRepACLType.DatabaseOwnership:
		case Ellavan.SQLA.Sit.Upload.DataBase.ConfRep.ConfRepACLType.PrivilegedServerRoles:
		case Ellavan.SQLA.Sit.Upload.DataBase.ConfRep.ConfRepACLType.PrivilegedDatabaseRoles:
		case Ellavan.SQLA.Sit.Upload.DataBase.ConfRep.ConfRepACLType.DbUserMapping:
			return odc;
		case Ellavan.SQLA.Sit.Upload.DataBase.ConfRep.ConfRepACLType.InheritedFromSchema:
		case Ellavan.SQLA.Sit.Upload.DataBase.ConfRep.ConfRepACLType.InheritedFromTableOrViewOrTvf:
		case Ellavan.SQLA.Sit.Upload.DataBase.ConfRep.ConfRepACLType.OwnershipInheritedFromSchema:
		case Ellavan.SQLA.Sit.Upload.DataBase.ConfRep.ConfRepACLType.OwnershipInheritedFromTableOrViewOrTvf:
			break;
		}
		throw new ArgumentOutOfRangeException("sodc", odc, null);
	}

	/// <summary>
	/// Only three inputs are accepted: DirectPermissions becomes InheritedFromServer, Ownership
	/// becomes OwnershipInheritedFromServer, and PrivilegedServerRoles is returned as is; every
	/// other value throws.
	/// </summary>
	private static Ellavan.SQLA.Sit.Upload.DataBase.ConfRep.ConfRepACLType ResolveServerAclType(Ellavan.SQLA.Sit.Upload.DataBase.ConfRep.ConfRepACLType dbo)
	{
		if (dbo == Ellavan.SQLA.Sit.Upload.DataBase.ConfRep.ConfRepACLType.DirectPermissions)
		{
			return Ellavan.SQLA.Sit.Upload.DataBase.ConfRep.ConfRepACLType.InheritedFromServer;
		}
		if (dbo == Ellavan.SQLA.Sit.Upload.DataBase.ConfRep.ConfRepACLType.Ownership)
		{
			return Ellavan.SQLA.Sit.Upload.DataBase.ConfRep.ConfRepACLType.OwnershipInheritedFromServer;
		}
		if (dbo != Ellavan.SQLA.Sit.Upload.DataBase.ConfRep.ConfRepACLType.PrivilegedServerRoles)
		{
			throw new ArgumentOutOfRangeException("dbo", dbo, null);
		}
		return dbo;
	}

	/// <summary>
	/// DirectPermissions becomes InheritedFromDatabase, and the six types in the check below are
	/// returned unchanged. Anything else throws, Ownership included, unlike in the schema and
	/// server mappings.
	/// </summary>
	private static Ellavan.SQLA.Sit.Upload.DataBase.ConfRep.ConfRepACLType ResolveDatabaseAclType(Ellavan.SQLA.Sit.Upload.DataBase.ConfRep.ConfRepACLType pdo)
	{
		if (pdo == Ellavan.SQLA.Sit.Upload.DataBase.ConfRep.ConfRepACLType.DirectPermissions)
		{
			return Ellavan.SQLA.Sit.Upload.DataBase.ConfRep.ConfRepACLType.InheritedFromDatabase;
		}
		if (pdo != Ellavan.SQLA.Sit.Upload.DataBase.ConfRep.ConfRepACLType.InheritedFromServer && pdo != Ellavan.SQLA.Sit.Upload.DataBase.ConfRep.ConfRepACLType.OwnershipInheritedFromServer && pdo != Ellavan.SQLA.Sit.Upload.DataBase.ConfRep.ConfRepACLType.DatabaseOwnership && pdo != Ellavan.SQLA.Sit.Upload.DataBase.ConfRep.ConfRepACLType.PrivilegedServerRoles && pdo != Ellavan.SQLA.Sit.Upload.DataBase.ConfRep.ConfRepACLType.PrivilegedDatabaseRoles && pdo != Ellavan.SQLA.Sit.Upload.DataBase.ConfRep.ConfRepACLType.DbUserMapping)
		{
			throw new ArgumentOutOfRangeException("pdo", pdo, null);
		}
		return pdo;
	}

	/// <summary>
	/// Takes the target's effective bits, not its own bits, from the TargetSet, and passes true as
	/// the last AddAclEntry argument.
	/// </summary>
	private static void GrantAclEntry(global::ImportContext importContext, TargetSet manager, SecurableTarget target, Ellavan.SQLA.Sit.Upload.DataBase.ConfRep.ConfRepACLType acl_type, int major_id, int minor_id)
	{
		BitSet p = manager.GetEffectiveBits(target);
		ImportTypes.AddAclEntry(importContext, p, acl_type, major_id, minor_id, true);
	}

	/// <summary>
	/// Passes the caller's bit set as given; issuer_id and grantee_id fill the same two id
	/// positions that the other overloads use for major_id and minor_id.
	/// </summary>
	private static void GrantAclEntry(global::ImportContext importContext, BitSet pm, Ellavan.SQLA.Sit.Upload.DataBase.ConfRep.ConfRepACLType acl_type, int issuer_id, int grantee_id)
	{
		ImportTypes.AddAclEntry(importContext, pm, acl_type, issuer_id, grantee_id, true);
	}

	/// <summary>
	/// Unlike GrantAclEntry, uses only the class's own bits and passes false as the last
	/// AddAclEntry argument.
	/// </summary>
	private static void RevokeAclEntry(global::ImportContext importContext, TargetSet manager, SecurableTarget subclassType, Ellavan.SQLA.Sit.Upload.DataBase.ConfRep.ConfRepACLType acl_type, int major_id, int minor_id)
	{
		BitSet p = manager.GetOwnBits(subclassType);
		ImportTypes.AddAclEntry(importContext, p, acl_type, major_id, minor_id, false);
	}

	/// <summary>
	/// The object id and the SettingsSource id are both v, and pm is placed in the third slot with
	/// the first two empty; this is the same layout as CreateTrailingPermissionEntry.
	/// </summary>
	private static global::AclEntry CreateAclEntry(BitSet pm, int v)
	{
		return new global::AclEntry(v, new SettingsSource(v, new BitSet[]
		{
			BitSet.Empty,
			BitSet.Empty,
			pm
		}));
	}

	/// <summary>
	/// Goes through RevokeAclEntry, so the entry carries the own bits of subclassType, the
	/// SysadminMetaobjects type and the false flag. The major id is whatever
	/// CertificatePrincipal.GetRetryCount() returns.
	/// </summary>
	private void AddSysadminAccess(global::ImportContext importContext, SecurableTarget subclassType, int grantee_id)
	{
		ImportTypes.RevokeAclEntry(importContext, this.permissionResolver, subclassType, Ellavan.SQLA.Sit.Upload.DataBase.ConfRep.ConfRepACLType.SysadminMetaobjects, this.CertificatePrincipal.GetRetryCount(), grantee_id);
	}

	private void AddPrivilegedServerRoles(global::ImportContext importContext, SecurableTarget subclassType, int grantee_id, int dbo)
	{
		// Each pair from EnumerateClassEntries is passed to the context as a whole collection,
		// tagged PrivilegedServerRoles with the true flag.
		IEnumerable<KeyValuePair<int, ICollection<global::AclEntry>>> values = EnumerateClassEntries(grantee_id, subclassType, dbo, this.permissionResolver);
		importContext.AddAclEntries<ICollection<global::AclEntry>>(values, Ellavan.SQLA.Sit.Upload.DataBase.ConfRep.ConfRepACLType.PrivilegedServerRoles, true);
	}

	/// <summary>
	/// For each target-class-to-id pair in ssi, r_ace is remapped into that class and the result is
	/// stored under the id. Two classes that share an id make Dictionary.Add throw
	/// ArgumentException.
	/// </summary>
	public IDictionary<int, ICollection<global::AclEntry>> MapPermissionsByClass(ICollection<global::AclEntry> r_ace, SecurableTarget subclassType, int? fmi, IDictionary<SecurableTarget, int> ssi)
	{
		Dictionary<int, ICollection<global::AclEntry>> dictionary = new Dictionary<int, ICollection<global::AclEntry>>();
		foreach (KeyValuePair<SecurableTarget, int> kvp in ssi)
		{
			ICollection<global::AclEntry> value = this.RemapPermissions(r_ace, subclassType, kvp.Key);
			dictionary.Add(kvp.Value, value);
		}
		return dictionary;
	}

	/// <summary>
	/// Adds special-object entries for the two schemas given by idInfoInstance and schemaId, and
	/// for some of the objects inside them. Each object in objId is classified once, and the first
	/// matching case wins: the schema itself, a view in the idInfoInstance schema, a procedure in
	/// the schemaId schema, or a child of such a view. Objects that match none of these get no
	/// entry.
	/// </summary>
	private void AddSchemaObjectAccess(global::ImportContext importContext, ImportTypes.ImportContext so, IDictionary<Ellavan.SQLA.Sit.ObjectModel.ObjectId, ImportTypes.SecurableKey> objId, int conf_rep_type_id, int? idInfoInstance, int? schemaId, TargetSet manager)
	{
		// Neither schema id is supplied, so no object can match any case.
		bool noSchemaGiven = !idInfoInstance.HasValue && !schemaId.HasValue;
		if (noSchemaGiven)
		{
			return;
		}
		// Starts from the union of the schema's SELECT, EXECUTE and REFERENCES bits.
		BitSet selectWithGrantOptionOnSpecial = manager.GetPermission((SecurableTarget)Ellavan.SQLA.Sit.ObjectModel.PermissionClass.SCHEMA, "SELECT");
		selectWithGrantOptionOnSpecial |= manager.GetPermission((SecurableTarget)Ellavan.SQLA.Sit.ObjectModel.PermissionClass.SCHEMA, "EXECUTE");
		selectWithGrantOptionOnSpecial |= manager.GetPermission((SecurableTarget)Ellavan.SQLA.Sit.ObjectModel.PermissionClass.SCHEMA, "REFERENCES");
		BitSet p;
		// SELECT WITH GRANT OPTION is optional. When it is absent, processing continues with the
		// three-permission union.
		bool hasSelectWithGrantOption = manager.TryGetPermission((SecurableTarget)Ellavan.SQLA.Sit.ObjectModel.PermissionClass.SCHEMA, "SELECT WITH GRANT OPTION", out p);
		if (hasSelectWithGrantOption)
		{
			selectWithGrantOptionOnSpecial |= p;
		}
		else
		{
			// Only servers at or above minimumVersion report the missing privilege; older versions
			// skip it silently. After the error is raised, the loop below still runs.
			bool atLeastMinimumVersion = this.ServerVersion >= ImportTypes.minimumVersion;
			if (atLeastMinimumVersion)
			{
				this.trace.TraceError(string.Format(CultureInfo.InvariantCulture, string.Format("{0} privilege should be applied to schema in database version {1}, but is missing for schema: {2}", "SELECT WITH GRANT OPTION", this.ServerVersion, so.GetName()), Array.Empty<object>()));
				RaiseImportErrorWithContext(SeverityLevel.Error, so);
			}
		}
		// Each of these three sets holds every own bit of its class except the named one. For
		// example, own bits 1011 minus SELECT bits 0001 give 1010.
		BitSet sv_all_special = manager.GetOwnBits((SecurableTarget)Ellavan.SQLA.Sit.Upload.Importer.Permissions.SecurableSubClasses.View).Except(manager.GetPermission((SecurableTarget)Ellavan.SQLA.Sit.Upload.Importer.Permissions.SecurableSubClasses.View, "SELECT"));
		BitSet sc_all_special = manager.GetOwnBits((SecurableTarget)Ellavan.SQLA.Sit.Upload.Importer.Permissions.SecurableSubClasses.Column).Except(manager.GetPermission((SecurableTarget)Ellavan.SQLA.Sit.Upload.Importer.Permissions.SecurableSubClasses.Column, "SELECT"));
		BitSet sscp_all_special = manager.GetOwnBits((SecurableTarget)Ellavan.SQLA.Sit.Upload.Importer.Permissions.SecurableSubClasses.StoredProcedure).Except(manager.GetPermission((SecurableTarget)Ellavan.SQLA.Sit.Upload.Importer.Permissions.SecurableSubClasses.StoredProcedure, "EXECUTE"));
		foreach (KeyValuePair<Ellavan.SQLA.Sit.ObjectModel.ObjectId, ImportTypes.SecurableKey> kvp in objId)
		{
			// A schema object gets the combined schema set with false as the last argument; the
			// three cases below all pass true.
			bool isSchemaObject = (idInfoInstance.HasValue && kvp.Value.GetId() == idInfoInstance.Value) || (schemaId.HasValue && kvp.Value.GetId() == schemaId.Value);
			if (isSchemaObject)
			{
				ImportTypes.AddAclEntry(importContext, selectWithGrantOptionOnSpecial, Ellavan.SQLA.Sit.Upload.DataBase.ConfRep.ConfRepACLType.SpecialObjects, conf_rep_type_id, kvp.Value.GetId(), false);
			}
			else
			{
				ImportTypes.SecurableKey some_so;
				// Objects whose parent is not in objId are skipped. This includes every object
				// directly under a schema that objId does not hold.
				bool parentMissing = !objId.TryGetValue(kvp.Value.GetParentId(), out some_so);
				if (parentMissing)
				{
					continue;
				}
				// Views whose direct parent is the idInfoInstance schema get all view bits except
				// SELECT.
				bool isViewInInstanceSchema = idInfoInstance != null && some_so.GetId() == idInfoInstance.Value && kvp.Value.GetTargetClass() == (SecurableTarget)Ellavan.SQLA.Sit.Upload.Importer.Permissions.SecurableSubClasses.View;
				if (isViewInInstanceSchema)
				{
					ImportTypes.AddAclEntry(importContext, sv_all_special, Ellavan.SQLA.Sit.Upload.DataBase.ConfRep.ConfRepACLType.SpecialObjects, conf_rep_type_id, kvp.Value.GetId(), true);
				}
				else
				{
					// Procedures whose direct parent is the schemaId schema get all procedure bits
					// except EXECUTE.
					bool isProcedureInSchema = schemaId != null && some_so.GetId() == schemaId.Value && kvp.Value.GetTargetClass() == (SecurableTarget)Ellavan.SQLA.Sit.Upload.Importer.Permissions.SecurableSubClasses.StoredProcedure;
					if (isProcedureInSchema)
					{
						ImportTypes.AddAclEntry(importContext, sscp_all_special, Ellavan.SQLA.Sit.Upload.DataBase.ConfRep.ConfRepACLType.SpecialObjects, conf_rep_type_id, kvp.Value.GetId(), true);
					}
					else
					{
						ImportTypes.SecurableKey schema_so;
						// Looks two levels up: the parent must be a View, and the parent's schema
						// must be the idInfoInstance schema. The object's own class is not
						// checked, and the column set is applied.
						bool parentIsViewInInstanceSchema = idInfoInstance != null && objId.TryGetValue(some_so.GetSchemaId(), out schema_so) && schema_so.GetId() == idInfoInstance.Value && some_so.GetTargetClass() == (SecurableTarget)Ellavan.SQLA.Sit.Upload.Importer.Permissions.SecurableSubClasses.View;
						if (parentIsViewInInstanceSchema)
						{
							ImportTypes.AddAclEntry(importContext, sc_all_special, Ellavan.SQLA.Sit.Upload.DataBase.ConfRep.ConfRepACLType.SpecialObjects, conf_rep_type_id, kvp.Value.GetId(), true);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Builds a one-entry collection keyed by t, with pm in the first slot;
	/// CreateTrailingPermissionEntry differs only in putting pm in the third slot. The trustee id
	/// and the object id are both id.
	/// </summary>
	private static KeyValuePair<T, ICollection<global::AclEntry>> CreateLeadingPermissionEntry<T>(T t, int id, BitSet pm)
	{
		SettingsSource trustee_flags = new SettingsSource(id, new BitSet[]
		{
			pm,
			BitSet.Empty,
			BitSet.Empty
		});
		global::AclEntry ace = new global::AclEntry(id, trustee_flags);
		return new KeyValuePair<T, ICollection<global::AclEntry>>(t, new global::AclEntry[]
		{
			ace
		});
	}

	private static KeyValuePair<T, ICollection<global::AclEntry>> CreateTrailingPermissionEntry<T>(T t, int id, BitSet pm)
	{
		SettingsSource trustee_flags = new SettingsSource(id, new BitSet[]
		{
			BitSet.Empty,
			BitSet.Empty,
			pm
		});
		global::AclEntry ace = new global::AclEntry(id, trustee_flags);
		return new KeyValuePair<T, ICollection<global::AclEntry>>(t, new global::AclEntry[]
		{
			ace
		});
	}

	private static bool HasNegativeMajorId(SecurableObjectId id)
	{
		return id.MajorId < 0;
	}

	/// <summary>
	/// For each collection, copies every entry that has third-slot bits and whose object id appears
	/// in dbi. The copy is re-keyed to the mapped token's GetRetryCount() value, keeps the trustee,
	/// and carries only the third-slot bits. Entries without a dbi mapping or without third-slot
	/// bits add nothing.
	/// </summary>
	private static void AppendGrantedEntries<T>(IEnumerable<KeyValuePair<ImportTypes.SecurableKey, T>> esi, IDictionary<int, SessionToken> dbi) where T : ICollection<global::AclEntry>
	{
		using (IEnumerator<KeyValuePair<ImportTypes.SecurableKey, T>> enumerator = esi.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				KeyValuePair<ImportTypes.SecurableKey, T> kvp_low_all_schema = enumerator.Current;
				// Enumerates a copy of the collection because Add changes the original inside the
				// loop. This also means the new entries are not revisited.
				using (List<global::AclEntry>.Enumerator entryEnumerator = new List<global::AclEntry>(kvp_low_all_schema.Value).GetEnumerator())
				{
					while (entryEnumerator.MoveNext())
					{
						global::AclEntry ace = entryEnumerator.Current;
						bool noThirdBits = ace.GetFlags().GetThirdBits() == BitSet.Empty;
						if (!noThirdBits)
						{
							SessionToken sdi;
							bool objectMissing = !dbi.TryGetValue(ace.GetObjectId(), out sdi);
							if (!objectMissing)
							{
								global::AclEntry some_ace = new global::AclEntry(sdi.GetRetryCount(), new SettingsSource(ace.GetFlags().GetTrusteeId(), new BitSet[]
								{
									BitSet.Empty,
									BitSet.Empty,
									ace.GetFlags().GetThirdBits()
								}));
								kvp_low_all_schema.Value.Add(some_ace);
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Translates each of an entry's three bit sets from subclassType to object_to_add with
	/// ImpliedBits, keeping the object id and trustee. An entry is dropped only when all three
	/// results are empty, and an empty r_ace gives an empty list.
	/// </summary>
	private ICollection<global::AclEntry> RemapPermissions(ICollection<global::AclEntry> r_ace, SecurableTarget subclassType, SecurableTarget object_to_add)
	{
		List<global::AclEntry> result = new List<global::AclEntry>();
		foreach (global::AclEntry o in r_ace)
		{
			BitSet v = this.permissionResolver.ImpliedBits(subclassType, o.GetFlags().GetFirstBits(), object_to_add);
			BitSet v2 = this.permissionResolver.ImpliedBits(subclassType, o.GetFlags().GetSecondBits(), object_to_add);
			BitSet v3 = this.permissionResolver.ImpliedBits(subclassType, o.GetFlags().GetThirdBits(), object_to_add);
			bool firstBitsEmpty = v == BitSet.Empty;
			// For example, results of empty, empty and non-empty keep the entry, with only its
			// third slot set.
			if (firstBitsEmpty)
			{
				bool otherBitsEmpty = v2 == BitSet.Empty && v3 == BitSet.Empty;
				if (otherBitsEmpty)
				{
					continue;
				}
			}
			SettingsSource trustee_flags = new SettingsSource(o.GetFlags().GetTrusteeId(), new BitSet[]
			{
				v,
				v2,
				v3
			});
			global::AclEntry item = new global::AclEntry(o.GetObjectId(), trustee_flags);
			result.Add(item);
		}
		return result;
	}

	/// <summary>
	/// Membership test against the static supportedObjectTypes collection.
	/// </summary>
	private static bool IsSupportedObjectType(SqlObjectType someSot)
	{
		return ImportTypes.supportedObjectTypes.Contains(someSot);
	}

	private static bool IsDirectIdSource(ObjectIdInfo idInfo)
	{
		return idInfo.IdSource == IdSourceType.None;
	}

	private static bool IsSqlLogin(Login login)
	{
		return login.LoginType == ServerPrincipalType.SQL_LOGIN;
	}

	private static bool IsWindowsLogin(Login login)
	{
		// Windows groups count as Windows logins here as well as individual Windows logins.
		return login.LoginType == ServerPrincipalType.WINDOWS_LOGIN || login.LoginType == ServerPrincipalType.WINDOWS_GROUP;
	}

	private static bool HasDatabaseAuthentication(User user)
	{
		DbPrincipalAuthType? authenticationType = user.AuthenticationType;
		DbPrincipalAuthType dbPrincipalAuthType = DbPrincipalAuthType.DATABASE;
		// True only when AuthenticationType has a value equal to DATABASE; a null
		// AuthenticationType yields false because the null check fails.
		return authenticationType.GetValueOrDefault() == dbPrincipalAuthType & authenticationType != null;
	}

	private static bool IsSpecialUser(User user)
	{
		// An exact, case-sensitive ordinal comparison against "dbo".
		return user.Name == "dbo";
	}

	private static bool IsCustomRole(ServerRole role)
	{
		// A server role is custom only when it is neither fixed nor judged an admin role by
		// IsAdminServerRole.
		return !role.IsFixedRole && !ImportTypes.IsAdminServerRole(role);
	}

	private static bool IsCustomRole(Role role)
	{
		// Same rule for database roles, using IsAdminRole.
		return !role.IsFixedRole && !ImportTypes.IsAdminRole(role);
	}

	private static bool IsKeyOrCertificateUser(User user)
	{
		User user2 = user;
		// True for both certificate-mapped and asymmetric-key-mapped users.
		DbPrincipalType userType = user2.UserType;
		return userType == DbPrincipalType.CERTIFICATE_MAPPED_USER || userType == DbPrincipalType.ASYMMETRIC_KEY_MAPPED_USER;
	}
}
