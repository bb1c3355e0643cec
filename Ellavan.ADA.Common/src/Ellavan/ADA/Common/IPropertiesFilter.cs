/*
 * Contract filtering the properties of one AD change element.
 */
namespace Ellavan.ADA.Common
{
    public interface IPropertiesFilter
    {
        void Filter(ADChangeElem elem);
    }
}
