/*
 * Builds preconfigured SnapshotStorageCreator instances: a default one registering the GUID,
 * object type, primary group and SID map builders, and an extended one that adds DN, manager and
 * organizational-unit builders on top of it.
 */
namespace Ellavan.ADA.Common.Snapshot
{
    public static class SnapshotStorageHolderCreatorFactory
    {
        public static SnapshotStorageCreator GetDefaultCreator()
        {
            var creator = new SnapshotStorageCreator();

            // The registration order here is the order in which Append and Clear reach the
            // builders.
            creator.SetGuidMapBuilder(new SnapshotMapBuilder3());
            creator.SetObjectTypeMapBuilder(new SnapshotMapBuilder2());
            creator.SetPrimaryGroupMapBuilder(new IntSidSnapshotMapBuilder());
            creator.SetSidMapBuilder(new SidSnapshotMapBuilder());

            return creator;
        }

        public static SnapshotStorageCreator GetCreatorWithDn(bool includeOnlyManagers = true)
        {
            IObjectPropertiesMapBuilder<string> dnMapBuilder;
            var creator = GetDefaultCreator();

            // When true, the DN builder is the PropertiesMapBuilder wrapped in
            // SnapshotMapBuilder<string> with an ObjectAttributeFilter; when false, the plain
            // PropertiesMapBuilder is used.
            if (includeOnlyManagers)
            {
                dnMapBuilder = new SnapshotMapBuilder<string>(new PropertiesMapBuilder(), new ObjectAttributeFilter());
            }
            else
            {
                dnMapBuilder = new PropertiesMapBuilder();
            }

            creator.SetDnMapBuilder(dnMapBuilder);
            creator.SetManagerMapBuilder(new GuidContentsStorage());
            creator.SetOrganizationalUnitMapBuilder(new SnapshotMapStorage());

            return creator;
        }
    }
}
