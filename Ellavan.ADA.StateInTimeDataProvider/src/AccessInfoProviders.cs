/*
 * Builds, from one extracted domain snapshot, the providers that answer permission, property-set
 * and effective-access questions, and hands them out through plain getters. The constructor loads
 * the snapshot from the file provider's stream and derives control access rights from the
 * snapshot's object type storage. It shares that rights collection and the given schema with all
 * three providers. Only the effective access checker also receives the snapshot and its expanded
 * memberships.
 */
using Ellavan.ADA.Common.Configurations;
using Ellavan.ADA.Common.DBReporting;
using Ellavan.ADA.Common.MembershipTracking;
using Ellavan.ADA.Common.Snapshot;
using Ellavan.ADA.StateInTimeDataProvider.EffectivePermissions;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Common.ActiveDirectory;

internal sealed class AccessInfoProviders
{
    private readonly PermissionInfoProvider permissionInfoProvider;
    private readonly PropertySetInfoProvider propertySetInfoProvider;
    private readonly EffectiveAccessChecker accessRequestProvider;

    /// <summary>
    /// All loading and wiring happens here, once per instance. Each getter then returns the same
    /// provider object on every call.
    /// </summary>
    public AccessInfoProviders(SnapshotFileProvider snapshotFileProvider, ScopeCommonSettings commonSettings, ActiveDirectorySchema schema)
    {
        // Load snapshot data
        var snapshot = new DomainSnapshot(snapshotFileProvider.ExtractedFileStream, snapshotFileProvider.DomainName);

        // Ctrl rights
        var ctrlRights = new ControlAccessRightsCollection(new ControlAccessRightsSnapshotCollection(snapshot.Storage.ObjectTypeStorage));

        // MembershipManager
        var snapshotMan = new SnapshotMembershipManager(snapshot);


        // Init Data provider
        var authzProvider = new AuthzEffectiveAccessRequestSchemaProvider(schema, ctrlRights);
        // Memberships are expanded from the snapshot-backed manager, so the checker sees group
        // membership as recorded in that snapshot.
        var effectiveMemeberships = snapshotMan.GetExpandedMembershipProvider();
        this.accessRequestProvider = new EffectiveAccessChecker(authzProvider, effectiveMemeberships, snapshot);
        this.permissionInfoProvider = new PermissionInfoProvider(schema, ctrlRights);
        this.propertySetInfoProvider = new PropertySetInfoProvider(schema, ctrlRights);
    }

    public PermissionInfoProvider GetPermissionInfoProvider() => this.permissionInfoProvider;

    public PropertySetInfoProvider GetPropertySetInfoProvider() => this.propertySetInfoProvider;


    public EffectiveAccessChecker GetAccessRequestProvider() => this.accessRequestProvider;
}
