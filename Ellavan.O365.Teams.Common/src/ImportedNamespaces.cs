// Namespaces that Licenses/ILicenseManager.cs and Utils/INodeSerializer.cs import without using any
// type from them. Their assemblies are not in the tree and an empty namespace does not travel in an
// assembly's metadata, so they are declared here, empty, for those imports to resolve.
namespace Ellavan.AuditCore.ConfigServer.DevMod { }
namespace Ellavan.AuditCore.ConfigServer.Sources.System { }
namespace Ellavan.Common.CoreNode.Nodes { }
