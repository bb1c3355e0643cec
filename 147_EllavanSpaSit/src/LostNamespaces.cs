// Ellavan.Spa.Common.* namespaces that files of this part import, whose types stand in 055 under
// Ellavan.Common.Sit.* (reached through src/GlobalUsings.cs). Declared empty so that the using
// lines resolve (143's declarations of the same do not reach here: an empty namespace is not
// written into an assembly); no type is written for them.
namespace Ellavan.Spa.Common.Provider { }
namespace Ellavan.Spa.Common.Impersonation { }
namespace Ellavan.Spa.Common.ContextProvider { }
namespace Ellavan.Spa.Common.Consumer { }
