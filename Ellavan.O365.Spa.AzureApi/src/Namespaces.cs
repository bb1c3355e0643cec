// A namespace that files of this assembly import but that no line of the tree declares for it, and
// from which no type is used. Declared empty so that the using lines resolve.
namespace Ellavan.Utils
{
}
