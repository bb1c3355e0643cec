// Namespaces that this part's using lines name but whose types it doesn't use; declared so that
// the using lines resolve (their libraries are not in the tree).
namespace Ellavan.PELVEVO.SessionInterfaces { }
namespace Ellavan.Common.ComputerCollection { }
namespace UAVR.Common.Logger { }
