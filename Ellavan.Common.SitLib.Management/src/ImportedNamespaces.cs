// Lost from the decompiled tree: StateInTimeSyncManagerRunner imports Ellavan.AuditCore.Node and
// IStorageSnapshotHandler imports Ellavan.AuditCoreHelpers.CommonTypes, but neither uses a type
// of them and no assembly in the build declares one, so the namespaces are declared here and no
// type is written for them.
namespace Ellavan.AuditCore.Node
{
}

namespace Ellavan.AuditCoreHelpers.CommonTypes
{
}
