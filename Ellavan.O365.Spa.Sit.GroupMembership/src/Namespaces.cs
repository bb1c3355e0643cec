// Namespaces that files of this assembly import but that no line of the tree declares, and from which
// no type is used. Declared empty so that the using lines resolve.
namespace Ellavan.Utils
{
}

namespace Ellavan.Common.SitLib.Utils.Xml
{
}

namespace Ellavan.O365.Spa.GroupMembers.MessageModel
{
}
