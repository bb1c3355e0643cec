// Namespaces that files of this part import, whose types stand in 055 under Ellavan.Common.Sit.*
// (reached through GlobalUsings.cs), in the Ellavan.Spa.Common root namespace, or are not used.
// Declared empty so that the using lines resolve; no type is written for them (as in 143 and 147).
namespace Ellavan.Spa.Common.Provider { }
namespace Ellavan.Spa.Common.ContextProvider { }
namespace Ellavan.Spa.Common.Impersonation { }
namespace Ellavan.Spa.Common.Configurations { }
namespace Ellavan.Spa.Common.Configurations.Enums { }
namespace Ellavan.Spa.Common.CoreConfigurations { }
namespace Ellavan.Spa.Common.Saver { }
namespace Ellavan.Spa.Common.Data.Entities { }
namespace Ellavan.Spa.Common.Core.Data { }
namespace Ellavan.Spa.Common.Core.Configurations.HierarchyNodeBehaviour { }
namespace Ellavan.Spa.Common.Task.CollectorBase { }
namespace Ellavan.Spa.Common.Sit.Account { }
namespace Ellavan.Spa.Common.Sit.Code { }
namespace Ellavan.Spa.Common.Sit.Report { }
namespace Ellavan.Spa.Common.Sit.Resources { }
namespace Ellavan.Spa.Common.Sit.Collect.ObjectModel { }
namespace Ellavan.Spa.Common.Sit.Task.Aggregation { }
namespace Ellavan.Spa.Common.Sit.Task.EventBroker { }
namespace Ellavan.Spa.Common.Sit.Task.Upload { }
namespace Ellavan.Spa.Common.Sit.Task.Container.CollectItem.Subtasks { }
namespace Ellavan.Spa.Data { }
namespace Ellavan.Common.Logging { }
namespace Ellavan.O365.Extensions { }
namespace Ellavan.O365.Spa.DcLib { }
namespace Ellavan.O365.Spa.Core.Configurations.Interfaces.Infrastructure { }
namespace Ellavan.O365.Spa.Sit.Collect.Async { }
namespace Ellavan.O365.Spa.Sit.Container.Configurations { }
namespace Ellavan.O365.Spa.Sit.Snapshot.Reader.ObsoleteConverter.Version1_Meissa.Entity { }
