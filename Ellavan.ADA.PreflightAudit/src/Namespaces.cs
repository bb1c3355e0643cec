// A namespace that this part's using lines name but whose types it doesn't use; declared so that
// the using lines resolve (its library is not in the tree).
namespace Ellavan.Common.Security { }
