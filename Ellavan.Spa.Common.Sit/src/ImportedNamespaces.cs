// Ellavan.Spa.Common.* namespaces that files of this part import, whose types stand in 055 under
// Ellavan.Common.Sit.* (reached through src/GlobalUsings.cs) or in the Ellavan.Spa.Common root
// namespace. Declared empty so that the using lines resolve; no type is written for them.
namespace Ellavan.Spa.Common.Provider { }
namespace Ellavan.Spa.Common.Impersonation { }
namespace Ellavan.Spa.Common.ContextProvider { }
namespace Ellavan.Spa.Common.Holder { }
namespace Ellavan.Spa.Common.Consumer { }
namespace Ellavan.Spa.Common.CreationPolicyBinders { }

// Imported by files of this part, their types reached elsewhere or not used; declared nowhere in the
// build. Ellavan.Spa.Common.Sit.Utils makes the relative `using Utils;` lines resolve to a namespace
// (otherwise they hit the class Ellavan.Spa.Common.Utils).
namespace Ellavan.Spa.Utils { }
namespace Ellavan.Spa.Common.Sit.Utils { }
namespace Ellavan.Spa.Common.Sit.Tasks { }
namespace Ellavan.Spa.Common.Sit.Catalog.Data { }
namespace Ellavan.Spa.Common.Database { }
namespace Ellavan.Spa.Common.Data.Utils { }
namespace Ellavan.Spa.Common.Tasks { }
namespace Ellavan.Spa.Common.Context { }
namespace Ellavan.AuditCore.Node { }
namespace Ellavan.AuditCore.Configurations { }
namespace Ellavan.Spa.Core.Common { }
namespace Ellavan.Spa.Common.Core.Common { }
namespace Ellavan.Spa.Common.Saver { }
namespace Ellavan.Common.Azure { }
namespace Ellavan.AuditCore.Node.ZeroSession.Filter { }
namespace Ellavan.Common.AzureApiHelper.Common.Services.Threading { }
