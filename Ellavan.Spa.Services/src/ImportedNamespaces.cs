// Namespaces that this assembly's using lines name and that no assembly declares; the types these
// files reach through them stand elsewhere (their own sub-namespaces, Ellavan.Spa.Core, Ellavan.Spa.Common).
namespace Ellavan.Spa.Common.Wcf { }
namespace Ellavan.Spa.Common.Diagnostics { }
namespace Ellavan.Spa.Common.Provider { }
namespace Ellavan.Spa.Common.Impersonation { }
namespace Ellavan.Spa.Common.SitUsageReporting { }
namespace Ellavan.Spa.Common.Core.Archives { }
namespace Ellavan.Spa.Common.Core.Membership { }
namespace Ellavan.Spa.Core.Common.Configurations.Nodes { }
namespace Ellavan.Spa.Core.License { }
namespace Ellavan.Spa.Core.Auth { }
namespace Ellavan.Spa.Core.Health { }
namespace Ellavan.Spa.Core.Reports { }
namespace Ellavan.Spa.Core.StoredProcedures { }
namespace Ellavan.Spa.Core.Membership { }
namespace Ellavan.Spa.Core.AuditArchive { }
namespace Ellavan.Spa.Sit.UploadFile { }
namespace Ellavan.Spa.Services.SpaService.ConfigurationUtilities { }
