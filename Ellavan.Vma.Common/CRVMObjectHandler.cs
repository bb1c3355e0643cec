// Part of Ellavan.Vma.Common, missing from the tree and written from its callers (176, 163): maps
// the properties of snapshot objects for reporting. 176 only hands it on with its session.
namespace Ellavan.Vma.Common
{
    public class CRVMObjectHandler
    {
    }
}
