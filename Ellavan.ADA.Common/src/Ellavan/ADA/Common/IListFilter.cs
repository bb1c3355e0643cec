/*
 * Contract filtering a list in place, with no return value.
 */
using System.Collections.Generic;

namespace Ellavan.ADA.Common
{
    public interface IListFilter<T>
    {
        void Filter(IList<T> items);
    }
}
