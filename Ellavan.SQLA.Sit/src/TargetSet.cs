using Ellavan.SQLA.Sit;
using Ellavan.SQLA.Sit.ObjectModel;
using Ellavan.SQLA.Sit.Upload.Importer.Permissions;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

/// <summary>
/// Indexes the permission names of securable classes as bits, together with the permissions they imply.
/// </summary>
internal sealed class TargetSet
{
    private static readonly SecurableComparer _securableComparer = new();

    private static readonly PermissionKeyComparer _permissionKeyComparer = new();

    /// <summary>
    /// Bits implied in a target by bits of a securable.
    /// </summary>
    readonly Dictionary<PrincipalPairKey, Dictionary<BitSet, BitSet>> _descendants = new(new PrincipalPairKeyComparer());

    /// <summary>
    /// Bits of the known permissions.
    /// </summary>
    readonly Dictionary<PermissionKey, BitSet> _myPermissions = new(_permissionKeyComparer);

    /// <summary>
    /// Maps a permission to the key under which its bits are kept.
    /// </summary>
    readonly Dictionary<PermissionKey, PermissionKey> _myKeys = new(_permissionKeyComparer);

    /// <summary>
    /// Known permission indexes.
    /// </summary>
    readonly Dictionary<SecurableTarget, BitSet> _myPermissionMask = new();

    /// <summary>
    /// Known permission indexes except permissions whose names contain one of <see cref="_NonScannedPrefixes"/>.
    /// </summary>
    readonly Dictionary<SecurableTarget, BitSet> _myColumnlessPermissionMask = new(_securableComparer);

    /// <summary>
    /// Cache for <see cref="IsCoveredBy(SecurableTarget, SecurableTarget)"/>.
    /// </summary>
    readonly Dictionary<PrincipalPairKey, bool> _containsPermissionMaskCache = new(new PrincipalPairKeyComparer());

    private static readonly List<string> _NonScannedPrefixes = new()
    {
        FormatStrings.alm(1048358627),
        FormatStrings.alm(1048358852),
        FormatStrings.alm(1048358597),
        FormatStrings.alm(1048358528),
        FormatStrings.alm(1048358600),
        FormatStrings.alm(1048358557)
    };

    /// <summary>
    /// Gets the bits of a permission of a securable.
    /// </summary>
    /// <param name="key">The securable.</param>
    /// <param name="name">The name of the permission.</param>
    /// <returns>The bits of the permission.</returns>
    /// <exception cref="ArgumentOutOfRangeException">No bits are known for the permission.</exception>
    public BitSet GetPermission(SecurableTarget key, string name) {
        // A null key or name throws ArgumentNullException from TryGetPermission before this line
        // is reached.
        if (!TryGetPermission(key, name, out var result)) {
            throw new ArgumentOutOfRangeException(Resources.UpdatingBuiltinAudit23, name, key?.ToString()!);
        }

        return result;
    }

    /// <summary>
    /// Tries to get the bits of a permission of a securable.
    /// </summary>
    /// <param name="key">The securable.</param>
    /// <param name="name">The name of the permission.</param>
    /// <param name="result">The bits of the permission.</param>
    /// <returns>Whether bits are known.</returns>
    /// <exception cref="ArgumentNullException"/>
    public bool TryGetPermission(SecurableTarget key, string name, out BitSet result) {
        if (key is null) {
            throw new ArgumentNullException(nameof(key));
        }

        if (name is null) {
            throw new ArgumentNullException(nameof(name));
        }

        result = default;
        // The name is first mapped to the key its bits are kept under. Several names can therefore
        // return the same bits.
        if (!_myKeys.TryGetValue(new PermissionKey(key, name), out var nameKeyIndexes)) {
            return false;
        }

        return _myPermissions.TryGetValue(nameKeyIndexes, out result);
    }

    /// <summary>
    /// Gets the bits of a permission of a securable by its trimmed name.
    /// </summary>
    /// <param name="key">The securable.</param>
    /// <param name="name">The name of the permission.</param>
    /// <returns>The bits of the permission.</returns>
    /// <exception cref="ArgumentOutOfRangeException">No bits are known for the permission.</exception>
    public BitSet GetTrimmedPermission(SecurableTarget key, string name) {
        if (!TryGetTrimmedPermission(key, name, out var result)) {
            throw new ArgumentOutOfRangeException(FormatStrings.alm(1048358826), name, key.ToString());
        }

        return result;
    }

    /// <summary>
    /// Tries to get the bits kept under the trimmed name of a permission of a securable.
    /// </summary>
    /// <param name="key">The securable.</param>
    /// <param name="name">The name of the permission.</param>
    /// <param name="result">The bits of the permission.</param>
    /// <returns>Whether bits are known.</returns>
    /// <exception cref="ArgumentNullException"/>
    public bool TryGetTrimmedPermission(SecurableTarget key, string name, out BitSet result) {
        if (key is null) {
            throw new ArgumentNullException(FormatStrings.alm(1048358815));
        }

        if (name is null) {
            throw new ArgumentNullException(FormatStrings.alm(1048358784));
        }

        // The trimmed name is looked up directly among the kept keys, without going through
        // _myKeys. Only names under which bits are kept match here, not their aliases.
        return _myPermissions.TryGetValue(new PermissionKey(key, name.Trim()), out result);
    }

    /// <summary>
    /// Tries to get the name under which the bits of a permission are kept.
    /// </summary>
    /// <param name="key">The securable.</param>
    /// <param name="name">The name of the permission.</param>
    /// <param name="aliasName">The name under which the bits are kept.</param>
    /// <returns>Whether the permission is known.</returns>
    public bool TryGetAliasName(SecurableTarget key, string name, out string aliasName) {
        if (!_myKeys.TryGetValue(new PermissionKey(key, name), out var alias)) {
            aliasName = null!;
            return false;
        }

        aliasName = alias.PermissionName;
        return true;
    }

    /// <summary>
    /// Gets the known permissions of a securable with their bits.
    /// </summary>
    /// <param name="qualifierKey">The securable.</param>
    /// <returns>Collection of permission names with their bits.</returns>
    public ICollection<KeyValuePair<string, BitSet>> GetPermissionsFor(SecurableTarget qualifierKey) {
        var result = new List<KeyValuePair<string, BitSet>>();
        foreach (var keyPair in _myKeys) {
            // Every name mapped to this securable is listed, so aliases of one kept key appear
            // with identical bits.
            if (keyPair.Key.Securable != qualifierKey) {
                continue;
            }

            result.Add(new(keyPair.Key.PermissionName, _myPermissions[keyPair.Value]));
        }

        return result;
    }

    /// <summary>
    /// Gets the bits implied in a securable by the given bits of the same securable.
    /// </summary>
    /// <param name="securableKey">The securable.</param>
    /// <param name="input">Initial bits.</param>
    /// <returns>Implied bits.</returns>
    public BitSet ImpliedBits(SecurableTarget securableKey, BitSet input) {
        return ImpliedBits(securableKey, input, securableKey);
    }

    /// <summary>
    /// Gets the bits implied in a target by the given bits of a securable.
    /// </summary>
    /// <param name="securableKey">Securable which holds the initial bits.</param>
    /// <param name="input">Initial bits.</param>
    /// <param name="granteeKey">Target in which the implied bits are calculated.</param>
    /// <returns>Implied bits.</returns>
    public BitSet ImpliedBits(SecurableTarget securableKey, BitSet input, SecurableTarget granteeKey) {
        // Empty input gives empty output even when securable and target are the same.
        if (input == BitSet.Empty) {
            return BitSet.Empty;
        }

        var result = BitSet.Empty;

        if (securableKey == granteeKey) {
            result |= input;
        }

        if (!_descendants.TryGetValue(new PrincipalPairKey(securableKey, granteeKey), out var myDescendants)) {
            return result;
        }

        // A single shared bit is enough to apply an entry. Implication is one step here because
        // Rebuild already closed the chains. Example: input {0, 2} with an entry {0} → {1, 3} on
        // the same securable gives {0, 1, 2, 3}.
        foreach (var pair in myDescendants) {
            if ((input & pair.Key) != BitSet.Empty) {
                result |= pair.Value;
            }
        }

        return result;
    }

    /// <summary>
    /// Gets all bits known for a securable.
    /// </summary>
    /// <param name="key">The securable.</param>
    /// <returns>Known bits or <see cref="BitSet.Empty"/>.</returns>
    public BitSet GetOwnBits(SecurableTarget key) {
        if (!_myPermissionMask.TryGetValue(key, out var result)) {
            result = BitSet.Empty;
        }

        return result;
    }

    /// <summary>
    /// Gets the bits known for a securable without the bits of permissions whose names contain one of <see cref="_NonScannedPrefixes"/>.
    /// </summary>
    /// <param name="key">The securable.</param>
    /// <returns>Effective bits or <see cref="BitSet.Empty"/>.</returns>
    public BitSet GetEffectiveBits(SecurableTarget key) {
        var result = GetOwnBits(key);
        if (result == BitSet.Empty) {
            return BitSet.Empty;
        }

        if (!_myColumnlessPermissionMask.TryGetValue(key, out var columnless)) {
            return BitSet.Empty;
        }

        return result & columnless;
    }

    /// <summary>
    /// Checks whether all bits of the securable imply all bits of the target.
    /// </summary>
    /// <param name="securableKey">Securable.</param>
    /// <param name="descendantKey">Target.</param>
    /// <returns>Whether the target is covered by the securable.</returns>
    public bool IsCoveredBy(SecurableTarget securableKey, SecurableTarget descendantKey) {
        var key = new PrincipalPairKey(securableKey, descendantKey);
        // The cache is keyed by the ordered pair, so (a, b) and (b, a) are computed separately.
        if (_containsPermissionMaskCache.TryGetValue(key, out var result)) {
            return result;
        }

        var permissionMask = GetOwnBits(securableKey);
        // Coverage holds only when the bits implied in the target equal the target's own bits
        // exactly. The result is cached per ordered pair.
        result = GetOwnBits(descendantKey) == ImpliedBits(securableKey, permissionMask, descendantKey);
        _containsPermissionMaskCache.Add(key, result);
        return result;
    }

    /// <summary>
    /// Rebuilds the bits and the implied permissions from the permission descriptions.
    /// </summary>
    /// <param name="permissions">Descriptions of permissions.</param>
    public void Rebuild(IEnumerable<PermissionClassRegistry> permissions) {
        _myKeys.Clear();
        _myPermissions.Clear();
        _descendants.Clear();
        _myPermissionMask.Clear();
        _myColumnlessPermissionMask.Clear();
        _containsPermissionMaskCache.Clear();

        var permissionTypes = new Dictionary<SecurableTarget, List<string>>(_securableComparer);
        var chains = new Dictionary<PermissionKey, List<PermissionKey>>(_permissionKeyComparer);

        foreach (var line in permissions) {
            var key = new PermissionKey(line.GetKind(), line.GetName());
            // Duplicate names keep the permission type of their first line.
            if (!_myKeys.ContainsKey(key)) {
                _myKeys.Add(key, new PermissionKey(line.GetKind(), line.GetPermType()));
            }

            if (!permissionTypes.TryGetValue(line.GetKind(), out var types)) {
                types = new List<string>();
                permissionTypes.Add(line.GetKind(), types);
            }

            if (!types.Contains(line.GetPermType())) {
                types.Add(line.GetPermType());
            }

            if (!string.IsNullOrEmpty(line.GetParentCoveringName())) {
                // A parent covering name is looked up on the parent kind, so the chain can cross
                // from one securable to another.
                var parentKey = new PermissionKey(line.GetParentKind(), line.GetParentCoveringName());
                if (!chains.TryGetValue(parentKey, out var covered)) {
                    covered = new List<PermissionKey>();
                    chains.Add(parentKey, covered);
                }

                covered.Add(key);
            }

            if (!string.IsNullOrEmpty(line.GetCoveringName())) {
                var coveringKey = new PermissionKey(line.GetKind(), line.GetCoveringName());
                if (!chains.TryGetValue(coveringKey, out var covered)) {
                    covered = new List<PermissionKey>();
                    chains.Add(coveringKey, covered);
                }

                covered.Add(key);
            }
        }

        // bits of securables which are not object sub classes
        foreach (var permissionKey in permissionTypes) {
            var names = new List<string>();
            var subClass = permissionKey.Key.GetSubClass();
            if (subClass.HasValue) {
                if (permissionKey.Key.GetPermissionClass() == PermissionClass.OBJECT) {
                    continue;
                }

                if (IsSynthetic(permissionKey.Key)) {
                    names.AddRange(permissionKey.Value);
                    // For the synthetic securables, the permission kept under this fixed name gets
                    // no bit. IsSecurableScanned drops the same name.
                    names.Remove(_myKeys[new PermissionKey(permissionKey.Key, FormatStrings.alm(1048358773))].PermissionName);
                } else {
                    // The only securables with a sub class allowed here are OBJECT sub classes and
                    // the two synthetic ones.
                    throw new ArgumentOutOfRangeException(FormatStrings.alm(1048358759), permissionKey.Key, null);
                }
            } else {
                names.AddRange(permissionKey.Value);
            }

            // The mask covers bits 0 to count - 1, one per kept name. For three names the mask is
            // bits 0, 1 and 2.
            _myPermissionMask[permissionKey.Key] = BitSet.CreateFirst(names.Count);
            // Bit positions follow the sorted names, so they do not depend on the order of the
            // input lines. Reordering or removing a name shifts every later bit.
            names.Sort();
            var index = 0;
            foreach (var name in names) {
                _myPermissions.Add(new PermissionKey(permissionKey.Key, name), BitSet.CreateSingle(index));
                index++;
            }
        }

        // object sub classes share the bits of OBJECT
        foreach (var permissionKey in permissionTypes) {
            var aliases = new List<string>();
            var subClass = permissionKey.Key.GetSubClass();
            // This must run after the previous loop. The sub classes read the bits already given
            // to OBJECT, and the indexer throws if OBJECT has no entry for a name.
            if (subClass.HasValue && permissionKey.Key.GetPermissionClass() == PermissionClass.OBJECT) {
                subClass = permissionKey.Key.GetSubClass();
                foreach (var subClassName in PermissionClassRegistry.GetSubClassNames(subClass.Value)) {
                    aliases.Add(_myKeys[new PermissionKey(permissionKey.Key, subClassName)].PermissionName);
                }

                _myPermissionMask[permissionKey.Key] = BitSet.Empty;
                foreach (var alias in aliases) {
                    var objectKey = new PermissionKey(PermissionClass.OBJECT, alias);
                    // A sub class reuses the OBJECT bits of the same permission type, so a bit
                    // means the same permission on OBJECT and on every object sub class.
                    _myPermissions.Add(new PermissionKey(permissionKey.Key, alias), _myPermissions[objectKey]);
                    _myPermissionMask[permissionKey.Key] |= _myPermissions[objectKey];
                }
            }
        }

        // column permissions are implied in their child sub classes
        foreach (var columnClass in new[] { SecurableSubClasses.Column, SecurableSubClasses.MultiStatementTvfColumn }) {
            var tableKeys = new List<string>();
            _myPermissionMask[columnClass] = BitSet.Empty;
            foreach (var tableKey in PermissionClassRegistry.GetSubClassNames(columnClass)) {
                var internalKey = new PermissionKey(columnClass, tableKey);
                foreach (var columnDescendant in PermissionClassRegistry.GetChildSubClasses(columnClass)) {
                    var columnDescendantKey = new PermissionKey(columnDescendant, tableKey);
                    var chain = new List<PermissionKey> { internalKey };
                    // Each child sub class of the column class is made to imply the column
                    // permission of the same name. Add throws if that chain key already exists.
                    chains.Add(columnDescendantKey, chain);
                }

                // Column permissions are kept under the column class but get the bits of the
                // OBJECT permission of the same name, so column and object bits line up.
                var objectKey = _myKeys[new PermissionKey(PermissionClass.OBJECT, tableKey)];
                var objectKeyName = objectKey.PermissionName;
                var columnOwnerKey = new PermissionKey(internalKey.Securable, objectKeyName);
                _myKeys.Add(internalKey, columnOwnerKey);
                tableKeys.Add(objectKeyName);
                _myPermissions.Add(columnOwnerKey, _myPermissions[objectKey]);
                _myPermissionMask[columnClass] |= _myPermissions[objectKey];
            }

            permissionTypes.Add(columnClass, tableKeys);
        }

        // recursive join
        foreach (var entityChain in chains) {
            // Expands each covering key into every key it implies, directly or through other
            // chains, so ImpliedBits needs only one lookup per bit. The list is replaced in place
            // with the collected keys; a key met twice is stored once.
            var entityChainStack = new Stack<PermissionKey>(entityChain.Value);
            var entityChainDependencies = new HashSet<PermissionKey>(_permissionKeyComparer);
            while (entityChainStack.Count != 0) {
                var current = entityChainStack.Pop();
                if (!entityChainDependencies.Contains(current)) {
                    entityChainDependencies.Add(current);
                }

                List<PermissionKey>? dependencies;
                if (!chains.TryGetValue(current, out dependencies)) {
                    continue;
                }

                foreach (var dependency in dependencies) {
                    // A dependency is followed only while the walk is still on the root's
                    // securable or stays on the securable it has reached. The walk can therefore
                    // cross to another securable and continue there, but never leaves that second
                    // securable again.
                    if (current.Securable == entityChain.Key.Securable || current.Securable == dependency.Securable) {
                        entityChainStack.Push(dependency);
                    }
                }
            }

            entityChain.Value.Clear();
            entityChain.Value.AddRange(entityChainDependencies);
        }

        // Keys are copied first because removing entries while enumerating the dictionary or list
        // would throw.
        foreach (var entityKey in new List<PermissionKey>(chains.Keys)) {
            if (!IsSecurableScanned(entityKey)) {
                chains.Remove(entityKey);
                continue;
            }

            foreach (var entityKeyItem in new List<PermissionKey>(chains[entityKey])) {
                if (!IsSecurableScanned(entityKeyItem)) {
                    chains[entityKey].Remove(entityKeyItem);
                }
            }
        }

        // Dropped keys are removed from _myKeys too. GetPermissionsFor, TryGetPermission and the
        // effective masks then never see them.
        foreach (var entityKey in new List<PermissionKey>(_myKeys.Keys)) {
            if (!IsSecurableScanned(entityKey)) {
                _myKeys.Remove(entityKey);
            }
        }

        // generate combos
        foreach (var entityChain in chains) {
            // Every chain key and every item left after filtering must still have a kept key in
            // _myKeys; the indexer throws otherwise.
            var ownKey = _myKeys[entityChain.Key];
            var ownBits = _myPermissions[ownKey];
            foreach (var entityKeyItem in entityChain.Value) {
                var itemKey = _myKeys[entityKeyItem];
                // The pair uses the item's kept securable. For a column permission this is the
                // column class, not the name it was listed under.
                var pairKey = new PrincipalPairKey(entityChain.Key.Securable, itemKey.Securable);
                if (!_descendants.TryGetValue(pairKey, out var existingKeys)) {
                    existingKeys = new Dictionary<BitSet, BitSet>();
                    _descendants.Add(pairKey, existingKeys);
                }

                if (existingKeys.TryGetValue(ownBits, out var previous)) {
                    // Several chains can share the same own bits, for example names kept under one
                    // permission type. Their implied bits are merged.
                    existingKeys[ownBits] = previous | _myPermissions[itemKey];
                } else {
                    existingKeys.Add(ownBits, _myPermissions[itemKey]);
                }
            }
        }

        // effective masks
        foreach (var permissionKey in _myKeys) {
            if (!IsSecurableScanned(permissionKey.Key)) {
                continue;
            }

            var excluded = false;
            foreach (var prefix in _NonScannedPrefixes) {
                // The match is a case-insensitive substring test anywhere in the name, not only at
                // the start.
                if (permissionKey.Key.PermissionName.IndexOf(prefix, StringComparison.OrdinalIgnoreCase) != -1) {
                    excluded = true;
                    break;
                }
            }

            if (excluded) {
                continue;
            }

            var myPermission = _myPermissions[permissionKey.Value];
            if (!_myColumnlessPermissionMask.TryGetValue(permissionKey.Key.Securable, out var myColumnLess)) {
                myColumnLess = BitSet.Empty;
            }

            // The mask collects bits of the kept names that pass the filter above, per securable.
            _myColumnlessPermissionMask[permissionKey.Key.Securable] = myPermission | myColumnLess;
        }
    }

    private static bool IsSynthetic(SecurableTarget securableKey) {
        return securableKey == SecurableSubClasses.UserMappedToCertOrKey || securableKey == SecurableSubClasses.LoginMappedToCertOrKey;
    }

    /// <summary>
    /// Gets whether the permission is kept: permissions of securables without sub class always are, synthetic securables keep all but the unscoped one, object sub classes keep their known names.
    /// </summary>
    /// <param name="securableKey">Permission key.</param>
    /// <returns>Whether the permission is kept.</returns>
    /// <exception cref="ArgumentOutOfRangeException">The securable class is unknown.</exception>
    private static bool IsSecurableScanned(PermissionKey securableKey) {
        var subClass = securableKey.Securable.GetSubClass();
        if (!subClass.HasValue) {
            return true;
        }

        if (IsSynthetic(securableKey.Securable)) {
            return securableKey.PermissionName != FormatStrings.alm(1048358773);
        }

        if (securableKey.Securable.GetPermissionClass() == PermissionClass.OBJECT) {
            return PermissionClassRegistry.GetSubClassNames(subClass.Value).Contains(securableKey.PermissionName);
        }

        // Same rule as Rebuild: a sub class that is neither OBJECT nor synthetic is rejected.
        throw new ArgumentOutOfRangeException(nameof(securableKey), securableKey, null);
    }

    private sealed class PrincipalPairKey
    {
        private readonly SecurableTarget _principal;
        private readonly SecurableTarget _target;

        public PrincipalPairKey(SecurableTarget principal, SecurableTarget target) {
            _principal = principal;
            _target = target;
        }

        public SecurableTarget Principal => _principal;

        public SecurableTarget Target => _target;

        public override string ToString() {
            return string.Format(CultureInfo.InvariantCulture, string.Format(FormatStrings.alm(1048358870), Principal, Target));
        }
    }

    private sealed class PermissionKey
    {
        private readonly SecurableTarget _securable;
        private readonly string _permissionName;

        public PermissionKey(SecurableTarget securable, string permissionName) {
            _securable = securable;
            _permissionName = permissionName;
        }

        public SecurableTarget Securable => _securable;

        public string PermissionName => _permissionName;

        public override string ToString() {
            return string.Format(CultureInfo.InvariantCulture, string.Format(FormatStrings.alm(1048358885), Securable, PermissionName));
        }
    }

    private sealed class PrincipalPairKeyComparer : IEqualityComparer<PrincipalPairKey>
    {
        private static readonly SecurableComparer _comparer = new();

        public bool Equals(PrincipalPairKey x, PrincipalPairKey y) {
            return _comparer.Equals(x.Principal, y.Principal) && _comparer.Equals(x.Target, y.Target);
        }

        public int GetHashCode(PrincipalPairKey obj) {
            // XOR makes (a, b) and (b, a) hash alike, but Equals compares principal to principal
            // and target to target, so they stay distinct keys.
            return _comparer.GetHashCode(obj.Principal) ^ _comparer.GetHashCode(obj.Target);
        }
    }

    private sealed class PermissionKeyComparer : IEqualityComparer<PermissionKey>
    {
        private static readonly SecurableComparer _comparer = new();

        public bool Equals(PermissionKey x, PermissionKey y) {
            // Permission names match ordinally and ignore case. Names differing only in case share
            // one entry, and the first line read wins in _myKeys.
            return _comparer.Equals(x.Securable, y.Securable) && StringComparer.OrdinalIgnoreCase.Equals(x.PermissionName, y.PermissionName);
        }

        public int GetHashCode(PermissionKey obj) {
            return _comparer.GetHashCode(obj.Securable) ^ StringComparer.OrdinalIgnoreCase.GetHashCode(obj.PermissionName);
        }
    }
}
