// SessionDatabaseOperator imports this namespace, but no line of this assembly calls anything
// from it. Declared so that the using resolves; nothing is added to it.
namespace Ellavan.Common.Services.Interfaces
{
}
