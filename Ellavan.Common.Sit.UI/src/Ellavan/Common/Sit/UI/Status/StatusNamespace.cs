// Lost from the decompiled tree: SessionsStateWriter imports Ellavan.Common.Sit.UI.Status, but none
// of the namespace's types is used anywhere in the tree, so the namespace is declared and no type
// is written for it.
namespace Ellavan.Common.Sit.UI.Status
{
}
