// Namespaces that files of this part import, whose types stand in Ellavan.Spa.Common's root
// namespace or in 055 (reached through GlobalUsings.cs). Declared empty so that the using lines
// resolve (as in 126 and 172).
namespace Ellavan.Spa.Common.Provider { }
namespace Ellavan.Spa.Common.ContextProvider { }
