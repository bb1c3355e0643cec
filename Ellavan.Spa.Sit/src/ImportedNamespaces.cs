// Ellavan.Spa.Common.* (and other) namespaces that files of this part import, whose types stand in
// 055 under Ellavan.Common.Sit.* (reached through GlobalUsings.cs), in the Ellavan.Spa.Common root
// namespace, or are not used. Declared empty so that the using lines resolve; no type is written
// for them (as in 143).
namespace Ellavan.Spa.Common.IO { }
namespace Ellavan.Spa.Common.EntityProvider { }
namespace Ellavan.Spa.Common.Extensions { }
namespace Ellavan.Spa.Common.Log { }
namespace Ellavan.Spa.Common.Logging { }
namespace Ellavan.Spa.Common.Saver { }
namespace Ellavan.Spa.Common.Services { }
namespace Ellavan.Spa.Common.Provider { }
namespace Ellavan.Spa.Common.Consumer { }
namespace Ellavan.Spa.Common.Impersonation { }
namespace Ellavan.Spa.Common.ContextProvider { }
namespace Ellavan.Spa.Common.Sit.Stats { }
namespace Ellavan.Spa.Common.Sit.Utils { }
namespace Ellavan.Spa.Common.Sit.ImpersonationLib { }
namespace Ellavan.Spa.Common.Sit.Data { }
namespace Ellavan.Spa.Common.Sit.Audit { }
namespace Ellavan.Spa.Common.Core.Configurations.Data { }
namespace Ellavan.Spa.Core.Common { }
namespace Ellavan.Spa.Core.Common.Configurations.Nodes { }
namespace Ellavan.Spa.Sit.Snapshot.DataHandler { }
namespace Ellavan.Spa.Sit.Snapshot.DataHandler.AccessPolicy { }
namespace Ellavan.Spa.Sit.Snapshot.DataHandler.Common { }
namespace Ellavan.Spa.Sit.Snapshot.DataHandler.SiteCollection { }
namespace Ellavan.Spa.Sit.Snapshot.FileSystemReader { }
namespace Ellavan.Spa.Sit.Snapshot.Reader.ObsoleteConverter.Version0_Maia.Constants { }
namespace Ellavan.Spa.Sit.Snapshot.Processor.EveryoneSharedObjects.UserPolicy { }
namespace Ellavan.Spa.Core.Audit.Interfaces { }
namespace Ellavan.Spa.Core.Audit.Database { }
namespace Ellavan.Spa.Core.Audit.Services.Interfaces.DataProtection { }
namespace Ellavan.SharePoint.Audit.Services.Interfaces.DataProtection { }
namespace Ellavan.Spa.Sit.Collect.SPGroupProcessor { }
