/*
 * Implements IAdChangeSearcher so that FindBySid returns null for every SID.
 */
namespace Ellavan.ADA.Common
{
    public class AdChangeSearcherStub : IAdChangeSearcher
    {
        public ADChangeElem FindBySid(string sid)
        {
            return null;
        }
    }
}
