/*
 * Contract that finds an AD change element by SID.
 */
namespace Ellavan.ADA.Common
{
    public interface IAdChangeSearcher
    {
        ADChangeElem FindBySid(string sid);
    }
}
