/*
 * Property filter that does nothing: Filter leaves the change element as it is.
 */
using Ellavan.ADA.Common.Utils;

namespace Ellavan.ADA.Common
{
    public class NoFilter : IPropertiesFilter
    {
        public void Filter(ADChangeElem elem)
        {
        }
    }
}
