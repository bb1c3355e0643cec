/*
 * Expands built-in permissions into one descriptor per securable kind, and holds static lookup
 * tables about securable subclasses. ExpandPermission fills a single descriptor with the trimmed
 * name, type and optional covering and parent data. It then sets the kind once per target and adds
 * a clone each time, so every result shares the same text but owns its kind. The static lists and
 * maps are built once for the type, and the getters hand out read-only wrappers or fresh copies.
 * Because of that, callers cannot change the shared tables. All setters are private, and only
 * ExpandPermission and Clone call them.
 */
using Ellavan.SQLA.Sit.ObjectModel;
using Ellavan.SQLA.Sit.Upload.Importer.Permissions;
using System;
using System.Collections.Generic;

internal sealed class PermissionClassRegistry : ICloneable
{
    /// <summary>
    /// Four column-like subclasses, converted once to SecurableTarget so callers compare against
    /// ready-made targets; GetObjectKinds exposes this list read-only.
    /// </summary>
    private static readonly List<SecurableTarget> aggregateSubclasses = new List<SecurableSubClasses> { SecurableSubClasses.Column, SecurableSubClasses.TableTypeColumn, SecurableSubClasses.MultiStatementTvfColumn, SecurableSubClasses.IndexColumn }.ConvertAll(subClass => (SecurableTarget)subClass);
    /// <summary>
    /// The first eight entries of simpleSubclasses, in the same order; GetParentKinds exposes them
    /// read-only. Adding a kind here does not add it to the 23-entry list below, or the reverse.
    /// </summary>
    private static readonly List<SecurableTarget> complexSubclasses = new List<SecurableSubClasses> { SecurableSubClasses.InternalTable, SecurableSubClasses.InlineTvf, SecurableSubClasses.SystemTable, SecurableSubClasses.View, SecurableSubClasses.Table, SecurableSubClasses.ExternalTable, SecurableSubClasses.FileTable, SecurableSubClasses.HistoryTable }.ConvertAll(subClass => (SecurableTarget)subClass);
    /// <summary>
    /// Twenty-three subclasses: the eight above plus further table, constraint, function, procedure
    /// and CLR trigger kinds. GetTableKinds exposes them read-only.
    /// </summary>
    private static readonly List<SecurableTarget> simpleSubclasses = new List<SecurableSubClasses> { SecurableSubClasses.InternalTable, SecurableSubClasses.InlineTvf, SecurableSubClasses.SystemTable, SecurableSubClasses.View, SecurableSubClasses.Table, SecurableSubClasses.ExternalTable, SecurableSubClasses.FileTable, SecurableSubClasses.HistoryTable, SecurableSubClasses.MsShippedTable, SecurableSubClasses.DroppedLedgerTable, SecurableSubClasses.SchemaVersionedTable, SecurableSubClasses.KeyConstraint, SecurableSubClasses.DefaultConstraint, SecurableSubClasses.RuleOrDefaultOnScalarTrigger, SecurableSubClasses.ScalarFunction, SecurableSubClasses.AggregateFunction, SecurableSubClasses.InlinedTableValuedFunction, SecurableSubClasses.ClrOrMultiStatementTvf, SecurableSubClasses.SqlStoredProcedure, SecurableSubClasses.ExtendedStoredProcedure, SecurableSubClasses.ReplicationFilterProcedure, SecurableSubClasses.ClrStoredProcedure, SecurableSubClasses.ClrTrigger }.ConvertAll(subClass => (SecurableTarget)subClass);
    /// <summary>
    /// Keyed lookup read by GetChildSubClasses. Most lists end with Schema, Database, Server or a
    /// shorter tail of that chain, and some keys list themselves, as RemoteServer does. A subclass
    /// missing from the keys makes GetChildSubClasses throw, so a new subclass needs an entry here
    /// before that method can serve it. For example, Login maps to Server alone, and Queue maps to
    /// QueueContent, Schema, Database and Server.
    /// </summary>
    private static readonly Dictionary<SecurableSubClasses, ICollection<SecurableSubClasses>> parentSubClassMap = new Dictionary<SecurableSubClasses, ICollection<SecurableSubClasses>>
    {
        {
            SecurableSubClasses.RemoteServer,
            new List<SecurableSubClasses> { SecurableSubClasses.RemoteServer, SecurableSubClasses.RemoteServerData }
        },
        {
            SecurableSubClasses.Trigger,
            new List<SecurableSubClasses> { SecurableSubClasses.InternalTable, SecurableSubClasses.View, SecurableSubClasses.Table, SecurableSubClasses.ExternalTable, SecurableSubClasses.FileTable, SecurableSubClasses.HistoryTable, SecurableSubClasses.MsShippedTable, SecurableSubClasses.DroppedLedgerTable, SecurableSubClasses.SchemaVersionedTable, SecurableSubClasses.Schema, SecurableSubClasses.Database, SecurableSubClasses.Server }
        },
        {
            SecurableSubClasses.DatabaseTrigger,
            new List<SecurableSubClasses> { SecurableSubClasses.Database, SecurableSubClasses.Server }
        },
        {
            SecurableSubClasses.AsymmetricKey,
            new List<SecurableSubClasses> { SecurableSubClasses.Schema, SecurableSubClasses.Database, SecurableSubClasses.Server }
        },
        {
            SecurableSubClasses.SymmetricKey,
            new List<SecurableSubClasses> { SecurableSubClasses.Schema, SecurableSubClasses.Database, SecurableSubClasses.Server }
        },
        {
            SecurableSubClasses.Certificate,
            new List<SecurableSubClasses> { SecurableSubClasses.Schema, SecurableSubClasses.Database, SecurableSubClasses.Server }
        },
        {
            SecurableSubClasses.DatabaseDdlTrigger,
            new List<SecurableSubClasses> { SecurableSubClasses.Schema, SecurableSubClasses.Database, SecurableSubClasses.Server }
        },
        {
            SecurableSubClasses.XmlSchemaCollection,
            new List<SecurableSubClasses> { SecurableSubClasses.Schema, SecurableSubClasses.Database, SecurableSubClasses.Server }
        },
        {
            SecurableSubClasses.Column,
            new List<SecurableSubClasses> { SecurableSubClasses.InternalTable, SecurableSubClasses.View, SecurableSubClasses.Table, SecurableSubClasses.ExternalTable, SecurableSubClasses.FileTable, SecurableSubClasses.HistoryTable, SecurableSubClasses.MsShippedTable, SecurableSubClasses.DroppedLedgerTable, SecurableSubClasses.SchemaVersionedTable, SecurableSubClasses.Schema, SecurableSubClasses.Database, SecurableSubClasses.Server }
        },
        {
            SecurableSubClasses.TableTypeColumn,
            new List<SecurableSubClasses> { SecurableSubClasses.UserDefinedTableType, SecurableSubClasses.Schema, SecurableSubClasses.Database, SecurableSubClasses.Server }
        },
        {
            SecurableSubClasses.ConstraintOrRule,
            new List<SecurableSubClasses> { SecurableSubClasses.InternalTable, SecurableSubClasses.View, SecurableSubClasses.Table, SecurableSubClasses.ExternalTable, SecurableSubClasses.FileTable, SecurableSubClasses.HistoryTable, SecurableSubClasses.MsShippedTable, SecurableSubClasses.DroppedLedgerTable, SecurableSubClasses.SchemaVersionedTable, SecurableSubClasses.KeyConstraint, SecurableSubClasses.DefaultConstraint, SecurableSubClasses.UserDefinedTableType, SecurableSubClasses.Schema, SecurableSubClasses.Database, SecurableSubClasses.Server }
        },
        {
            SecurableSubClasses.MultiStatementTvfColumn,
            new List<SecurableSubClasses> { SecurableSubClasses.ScalarFunction, SecurableSubClasses.AggregateFunction, SecurableSubClasses.ClrOrMultiStatementTvf, SecurableSubClasses.Schema, SecurableSubClasses.Database, SecurableSubClasses.Server }
        },
        {
            SecurableSubClasses.ScalarFunction,
            new List<SecurableSubClasses> { SecurableSubClasses.Schema, SecurableSubClasses.Database, SecurableSubClasses.Server }
        },
        {
            SecurableSubClasses.ClrOrMultiStatementTvf,
            new List<SecurableSubClasses> { SecurableSubClasses.Schema, SecurableSubClasses.Database, SecurableSubClasses.Server }
        },
        {
            SecurableSubClasses.ClrStoredProcedure,
            new List<SecurableSubClasses> { SecurableSubClasses.Schema, SecurableSubClasses.Database, SecurableSubClasses.Server }
        },
        {
            SecurableSubClasses.ApplicationRole,
            new List<SecurableSubClasses> { SecurableSubClasses.Schema, SecurableSubClasses.Database, SecurableSubClasses.Server }
        },
        {
            SecurableSubClasses.Assembly,
            new List<SecurableSubClasses> { SecurableSubClasses.Schema, SecurableSubClasses.Database, SecurableSubClasses.Server }
        },
        {
            SecurableSubClasses.MessageType,
            new List<SecurableSubClasses> { SecurableSubClasses.Schema, SecurableSubClasses.Database, SecurableSubClasses.Server }
        },
        {
            SecurableSubClasses.Contract,
            new List<SecurableSubClasses> { SecurableSubClasses.Schema, SecurableSubClasses.Database, SecurableSubClasses.Server }
        },
        {
            SecurableSubClasses.Service,
            new List<SecurableSubClasses> { SecurableSubClasses.Schema, SecurableSubClasses.Database, SecurableSubClasses.Server }
        },
        {
            SecurableSubClasses.Route,
            new List<SecurableSubClasses> { SecurableSubClasses.Schema, SecurableSubClasses.Database, SecurableSubClasses.Server }
        },
        {
            SecurableSubClasses.FullTextStoplist,
            new List<SecurableSubClasses> { SecurableSubClasses.Schema, SecurableSubClasses.Database, SecurableSubClasses.Server }
        },
        {
            SecurableSubClasses.FullTextCatalog,
            new List<SecurableSubClasses> { SecurableSubClasses.Schema, SecurableSubClasses.Database, SecurableSubClasses.Server }
        },
        {
            SecurableSubClasses.Synonym,
            new List<SecurableSubClasses> { SecurableSubClasses.Schema, SecurableSubClasses.Database, SecurableSubClasses.Server }
        },
        {
            SecurableSubClasses.IndexColumn,
            new List<SecurableSubClasses> { SecurableSubClasses.Index, SecurableSubClasses.InternalTable, SecurableSubClasses.View, SecurableSubClasses.Table, SecurableSubClasses.ExternalTable, SecurableSubClasses.FileTable, SecurableSubClasses.HistoryTable, SecurableSubClasses.MsShippedTable, SecurableSubClasses.DroppedLedgerTable, SecurableSubClasses.SchemaVersionedTable, SecurableSubClasses.Schema, SecurableSubClasses.Database, SecurableSubClasses.Server }
        },
        {
            SecurableSubClasses.Index,
            new List<SecurableSubClasses> { SecurableSubClasses.InternalTable, SecurableSubClasses.View, SecurableSubClasses.Table, SecurableSubClasses.ExternalTable, SecurableSubClasses.FileTable, SecurableSubClasses.HistoryTable, SecurableSubClasses.MsShippedTable, SecurableSubClasses.DroppedLedgerTable, SecurableSubClasses.SchemaVersionedTable, SecurableSubClasses.Schema, SecurableSubClasses.Database, SecurableSubClasses.Server }
        },
        {
            SecurableSubClasses.Function,
            new List<SecurableSubClasses> { SecurableSubClasses.InlineTvf, SecurableSubClasses.ScalarFunction, SecurableSubClasses.AggregateFunction, SecurableSubClasses.InlinedTableValuedFunction, SecurableSubClasses.ClrOrMultiStatementTvf, SecurableSubClasses.Schema, SecurableSubClasses.Database, SecurableSubClasses.Server }
        },
        {
            SecurableSubClasses.StoredProcedure,
            new List<SecurableSubClasses> { SecurableSubClasses.SqlStoredProcedure, SecurableSubClasses.ExtendedStoredProcedure, SecurableSubClasses.ReplicationFilterProcedure, SecurableSubClasses.ClrStoredProcedure, SecurableSubClasses.ClrTrigger, SecurableSubClasses.Schema, SecurableSubClasses.Database, SecurableSubClasses.Server }
        },
        {
            SecurableSubClasses.Queue,
            new List<SecurableSubClasses> { SecurableSubClasses.QueueContent, SecurableSubClasses.Schema, SecurableSubClasses.Database, SecurableSubClasses.Server }
        },
        {
            SecurableSubClasses.Conversation,
            new List<SecurableSubClasses> { SecurableSubClasses.Schema, SecurableSubClasses.Database, SecurableSubClasses.Server }
        },
        {
            SecurableSubClasses.Sequence,
            new List<SecurableSubClasses> { SecurableSubClasses.Schema, SecurableSubClasses.Database, SecurableSubClasses.Server }
        },
        {
            SecurableSubClasses.PartitionScheme,
            new List<SecurableSubClasses> { SecurableSubClasses.Schema, SecurableSubClasses.Database, SecurableSubClasses.Server }
        },
        {
            SecurableSubClasses.PartitionFunction,
            new List<SecurableSubClasses> { SecurableSubClasses.Schema, SecurableSubClasses.Database, SecurableSubClasses.Server }
        },
        {
            SecurableSubClasses.LocalLoginMappedToCertOrKey,
            new List<SecurableSubClasses> { SecurableSubClasses.Login, SecurableSubClasses.Server }
        },
        {
            SecurableSubClasses.Login,
            new List<SecurableSubClasses> { SecurableSubClasses.Server }
        },
        {
            SecurableSubClasses.NTAuthenticatedLoginOrGroup,
            new List<SecurableSubClasses> { SecurableSubClasses.Login, SecurableSubClasses.Server }
        },
        {
            SecurableSubClasses.LocalUserMappedToCertOrKey,
            new List<SecurableSubClasses> { SecurableSubClasses.User, SecurableSubClasses.Database, SecurableSubClasses.Server }
        },
        {
            SecurableSubClasses.PublicUser,
            new List<SecurableSubClasses> { SecurableSubClasses.User, SecurableSubClasses.Database, SecurableSubClasses.Server }
        },
        {
            SecurableSubClasses.User,
            new List<SecurableSubClasses> { SecurableSubClasses.Database, SecurableSubClasses.Server }
        },
        {
            SecurableSubClasses.NTAuthenticatedUserOrGroup,
            new List<SecurableSubClasses> { SecurableSubClasses.User, SecurableSubClasses.Database, SecurableSubClasses.Server }
        },
        {
            SecurableSubClasses.DatabaseRole,
            new List<SecurableSubClasses> { SecurableSubClasses.Database, SecurableSubClasses.Server }
        },
        {
            SecurableSubClasses.Schema,
            new List<SecurableSubClasses> { SecurableSubClasses.Database, SecurableSubClasses.Server }
        },
        {
            SecurableSubClasses.ServerRole,
            new List<SecurableSubClasses> { SecurableSubClasses.Server }
        },
        {
            SecurableSubClasses.Property,
            new List<SecurableSubClasses> { SecurableSubClasses.InternalTable, SecurableSubClasses.View, SecurableSubClasses.Table, SecurableSubClasses.ExternalTable, SecurableSubClasses.FileTable, SecurableSubClasses.HistoryTable, SecurableSubClasses.MsShippedTable, SecurableSubClasses.DroppedLedgerTable, SecurableSubClasses.SchemaVersionedTable, SecurableSubClasses.Index, SecurableSubClasses.ScalarFunction, SecurableSubClasses.AggregateFunction, SecurableSubClasses.ClrOrMultiStatementTvf, SecurableSubClasses.SqlStoredProcedure, SecurableSubClasses.ExtendedStoredProcedure, SecurableSubClasses.ReplicationFilterProcedure, SecurableSubClasses.ClrStoredProcedure, SecurableSubClasses.ClrTrigger, SecurableSubClasses.Database, SecurableSubClasses.Server }
        },
        {
            SecurableSubClasses.DatabasePrimaryEndpoint,
            new List<SecurableSubClasses> { SecurableSubClasses.Server, SecurableSubClasses.Endpoint }
        },
        {
            SecurableSubClasses.Database,
            new List<SecurableSubClasses> { SecurableSubClasses.Server }
        },
        {
            SecurableSubClasses.BrokerServiceConnectionEndpoint,
            new List<SecurableSubClasses> { SecurableSubClasses.Endpoint, SecurableSubClasses.Server }
        },
        {
            SecurableSubClasses.TcpListenerEndpoint,
            new List<SecurableSubClasses> { SecurableSubClasses.Endpoint, SecurableSubClasses.Server }
        },
        {
            SecurableSubClasses.HttpEndpoint,
            new List<SecurableSubClasses> { SecurableSubClasses.Endpoint, SecurableSubClasses.Server }
        },
        {
            SecurableSubClasses.TsqlEndpoint,
            new List<SecurableSubClasses> { SecurableSubClasses.Endpoint, SecurableSubClasses.Server }
        },
        {
            SecurableSubClasses.SimpleServerPermissionEndpoint,
            new List<SecurableSubClasses> { SecurableSubClasses.Endpoint, SecurableSubClasses.Server }
        },
        {
            SecurableSubClasses.ReadWriteMirrorEndpoint,
            new List<SecurableSubClasses> { SecurableSubClasses.Endpoint, SecurableSubClasses.Server }
        },
        {
            SecurableSubClasses.SpPrefixedExtendedStoredProcedure,
            new List<SecurableSubClasses> { SecurableSubClasses.ExtendedStoredProcedure, SecurableSubClasses.Schema, SecurableSubClasses.Database, SecurableSubClasses.Server }
        }
    };
    /// <summary>
    /// One shared list instance used by both entries of splitSubClassMap; GetSubClassNames copies
    /// it so a caller editing its result cannot change either entry. Its strings are matched by
    /// List.Contains with ordinal, case-sensitive equality.
    /// </summary>
    private static readonly ICollection<string> paramSubClasses = new List<string> { "COLUMN", "PARAMETER" };
    /// <summary>
    /// Only TableTypeColumn and MultiStatementTvfColumn have entries; GetSubClassNames throws for
    /// every other subclass.
    /// </summary>
    private static readonly Dictionary<SecurableSubClasses, ICollection<string>> splitSubClassMap = new Dictionary<SecurableSubClasses, ICollection<string>>
    {
        {
            SecurableSubClasses.TableTypeColumn,
            paramSubClasses
        },
        {
            SecurableSubClasses.MultiStatementTvfColumn,
            paramSubClasses
        }
    };

    /// <summary>
    /// Descriptor state. Kind is always set before a descriptor is cloned or returned, while
    /// parentKind and the two covering names may stay null.
    /// </summary>
    private SecurableTarget kind;
    private string name;
    private string permType;
    private string coveringName;
    private SecurableTarget parentKind;
    private string parentCoveringName;

    private static bool SubClassValidation(string permClass, SecurableSubClasses parentClass)
    {
        Dictionary<SecurableSubClasses, ICollection<string>> map = splitSubClassMap;
        SecurableSubClasses parentClass1 = parentClass;
        if (map.TryGetValue(parentClass1, out ICollection<string> validClasses))
            return validClasses.Contains(permClass);
        return true;
    }

    /// <summary>
    /// Makes permission descriptors.
    /// </summary>
    /// <param name="permission">Built-in permission.</param>
    /// <returns>Permission descriptors</returns>
    public static ICollection<PermissionClassRegistry> ExpandPermission(BuiltInPermission permission)
    {
        // A single working descriptor is reused for every kind added below. Each result is a
        // clone, and Clone copies the kind, so a later SetKind cannot alter descriptors already in
        // the list.
        var result = new List<PermissionClassRegistry>();
        var desc = new PermissionClassRegistry();
        // Name and PermType must be non-null, because Trim on null throws NullReferenceException
        // before anything is added.
        desc.SetName(permission.Name.Trim());
        desc.SetPermType(permission.PermType.Trim());

        // The covering names are optional: null or empty input leaves the field null rather than
        // empty.
        if (!string.IsNullOrEmpty(permission.CoveringName))
        {
            desc.SetCoveringName(permission.CoveringName.Trim());
        }

        if (!string.IsNullOrEmpty(permission.ParentCoveringName))
        {
            desc.SetParentCoveringName(permission.ParentCoveringName.Trim());
        }

        // The enum's zero value stands for "no parent class", leaving parentKind null; Clone
        // checks for exactly that null.
        if (permission.ParentClass != default(PermissionClass))
        {
            desc.SetParentKind(new SecurableTarget(permission.ParentClass));
        }

        // USER yields two descriptors in this order: one for UserMappedToCertOrKey, then one for
        // USER itself.
        if (permission.Class == PermissionClass.USER)
        {
            desc.SetKind(new SecurableTarget(SecurableSubClasses.UserMappedToCertOrKey));
            result.Add((PermissionClassRegistry)desc.Clone());

            desc.SetKind(new SecurableTarget(permission.Class));
            result.Add((PermissionClassRegistry)desc.Clone());
        }
        else if (permission.Class == PermissionClass.LOGIN)
        {
            // LOGIN mirrors the USER case: LoginMappedToCertOrKey first, then LOGIN itself.
            desc.SetKind(new SecurableTarget(SecurableSubClasses.LoginMappedToCertOrKey));
            result.Add((PermissionClassRegistry)desc.Clone());

            desc.SetKind(new SecurableTarget(permission.Class));
            result.Add((PermissionClassRegistry)desc.Clone());
        }
        else if (permission.Class == PermissionClass.OBJECT)
        {
            // Enum.GetValues lists every declared subclass, ordered by its underlying value, and a
            // kind is kept only if its own permission class is OBJECT. Column and
            // MultiStatementTvfColumn are passed over here whatever their class, and the OBJECT
            // class itself is added last.
            foreach (SecurableSubClasses subClass in Enum.GetValues(typeof(SecurableSubClasses)))
            {
                if (subClass == SecurableSubClasses.Column)
                    continue;

                if (subClass != SecurableSubClasses.MultiStatementTvfColumn)
                {
                    desc.SetKind(new SecurableTarget(subClass));

                    if (desc.GetKind().GetPermissionClass() == PermissionClass.OBJECT)
                    {
                        result.Add((PermissionClassRegistry)desc.Clone());
                    }
                }
            }

            desc.SetKind(new SecurableTarget(permission.Class));
            result.Add((PermissionClassRegistry)desc.Clone());
        }
        else
        {
            // Every other class yields exactly one descriptor, whose kind is the class itself.
            desc.SetKind(new SecurableTarget(permission.Class));
            result.Add((PermissionClassRegistry)desc.Clone());
        }

        return result;
    }

    /// <summary>
    /// Returns a new list, so callers may modify it freely. For example, TableTypeColumn gives
    /// ["COLUMN", "PARAMETER"], and any subclass without an entry throws
    /// ArgumentOutOfRangeException carrying that value.
    /// </summary>
    public static ICollection<string> GetSubClassNames(SecurableSubClasses subClass)
    {
        if (!splitSubClassMap.TryGetValue(subClass, out ICollection<string> result))
            throw new ArgumentOutOfRangeException("subClass", subClass, null);

        return new List<string>(result);
    }

    /// <summary>
    /// Works like GetSubClassNames but over parentSubClassMap: it copies the stored list or throws
    /// ArgumentOutOfRangeException for an unmapped subclass.
    /// </summary>
    public static ICollection<SecurableSubClasses> GetChildSubClasses(SecurableSubClasses subClass)
    {
        if (!parentSubClassMap.TryGetValue(subClass, out ICollection<SecurableSubClasses> result))
            throw new ArgumentOutOfRangeException("subClass", subClass, null);

        return new List<SecurableSubClasses>(result);
    }

    /// <summary>
    /// AsReadOnly wraps the shared static list without copying it, so Add or Remove on the returned
    /// collection throws NotSupportedException.
    /// </summary>
    public static ICollection<SecurableTarget> GetParentKinds()
    {
        return complexSubclasses.AsReadOnly();
    }

    public static ICollection<SecurableTarget> GetTableKinds()
    {
        return simpleSubclasses.AsReadOnly();
    }

    public static ICollection<SecurableTarget> GetObjectKinds()
    {
        return aggregateSubclasses.AsReadOnly();
    }

    /// <summary>
    /// Returns the column subclass that belongs to a securable kind.
    /// </summary>
    public static SecurableSubClasses ToSubClass(SecurableTarget permissionType)
    {
        // Only seven inputs are accepted. ClrOrMultiStatementTvf gives MultiStatementTvfColumn;
        // InlineTvf, Table, SystemTable, InternalTable and View give Column; and TableType gives
        // TableTypeColumn. Anything else, for example HistoryTable, reaches the throw.
        if (permissionType == (SecurableTarget)SecurableSubClasses.ClrOrMultiStatementTvf)
            return SecurableSubClasses.MultiStatementTvfColumn;

        if (
            permissionType == (SecurableTarget)SecurableSubClasses.InlineTvf ||
            permissionType == (SecurableTarget)SecurableSubClasses.Table ||
            permissionType == (SecurableTarget)SecurableSubClasses.SystemTable ||
            permissionType == (SecurableTarget)SecurableSubClasses.InternalTable ||
            permissionType == (SecurableTarget)SecurableSubClasses.View)
            return SecurableSubClasses.Column;

        if (permissionType == (SecurableTarget)SecurableSubClasses.TableType)
            return SecurableSubClasses.TableTypeColumn;

        throw new ArgumentOutOfRangeException("permissionType", permissionType, null);
    }

    public object Clone()
    {
        // MemberwiseClone shares the string fields, which are immutable, and also the
        // SecurableTarget references. Both targets are therefore replaced with their own clones,
        // so that a later SetKind on the source, as ExpandPermission does, leaves the copy
        // untouched.
        PermissionClassRegistry clone = (PermissionClassRegistry)MemberwiseClone();

        // Kind must already be set, because a null kind fails here; parentKind is optional and
        // stays null in the copy when it is absent.
        clone.SetKind((SecurableTarget)GetKind().Clone());
        if (GetParentKind() != null)
        {
            clone.SetParentKind((SecurableTarget)GetParentKind().Clone());
        }
        return clone;

    }

    /// <summary>
    /// Возвращает подкласс типа подчинения для прав.
    /// </summary>
    public SecurableTarget GetKind()
    {
        return kind;
    }

    private void SetKind(SecurableTarget value)
    {
        kind = value;
    }

    public string GetName()
    {
        return name;
    }

    private void SetName(string value)
    {
        name = value;
    }

    public string GetPermType()
    {
        return permType;
    }

    private void SetPermType(string value)
    {
        permType = value;
    }

    public string GetCoveringName()
    {
        return coveringName;
    }

    private void SetCoveringName(string value)
    {
        coveringName = value;
    }

    /// <summary>
    /// Возвращает тип подчинения родительского права.
    /// </summary>
    public SecurableTarget GetParentKind()
    {
        return parentKind;
    }

    private void SetParentKind(SecurableTarget value)
    {
        parentKind = value;
    }

    public string GetParentCoveringName()
    {
        return parentCoveringName;
    }

    private void SetParentCoveringName(string value)
    {
        parentCoveringName = value;
    }
}
