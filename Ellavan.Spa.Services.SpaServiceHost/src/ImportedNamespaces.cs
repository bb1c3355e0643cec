// Namespaces that files of this part import whose types stand in 141 (Ellavan.Spa.Common.Core.*,
// reached through the alias lines) or in the Ellavan.Spa.Common root namespace. Declared empty so
// that the using lines resolve (as in 143 and 147).
namespace Ellavan.Spa.Core.Common { }
namespace Ellavan.Spa.Core.Common.Configurations { }
namespace Ellavan.Spa.Core.Common.Configurations.Nodes { }
namespace Ellavan.Spa.Common.ContextProvider { }
namespace Ellavan.Spa.Common.Helpers { }
namespace Ellavan.Spa.Common.Logging { }
namespace Ellavan.Spa.Core.Tasks { }
namespace Ellavan.Spa.Core.Configurations.Logging { }
namespace Ellavan.Spa.Core.License { }
namespace Ellavan.Spa.Core.Reports { }
namespace Ellavan.Spa.Core.Reports.Email { }
namespace Ellavan.Spa.Common.Core.Data.Logging { }
