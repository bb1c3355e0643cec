// Written from its callers (FarmConsumerAdapter, PrincipalConsumerCompositor,
// RoleAssignmentConsumerCompositor): the argument names those constructors report when handed a
// null. The files name it Ellavan.Spa.Sit.Common.MenuConstants, but a namespace Ellavan.Spa.Sit.Common
// would capture the many relative `Common.Sit...` names of this assembly, so it stands beside its
// callers.
namespace Ellavan.Spa.Sit.Snapshot.Adapter.MenuConstants
{
    internal static class Constants
    {
        public const string SnapshotWriterName = "snapshotWriter";
        public const string FarmName = "farm";
        public const string PrincipalConsumerName = "principalConsumer";
        public const string TransitPrincipalConsumerName = "transitPrincipalConsumer";
        public const string PositiveNumberPrincipals = "nonOrphaned";
        public const string LevelMap = "levelMap";
        public const string MappedConsumer = "mappedConsumer";
        public const string UnmappedConsumer = "unmappedConsumer";
    }
}
