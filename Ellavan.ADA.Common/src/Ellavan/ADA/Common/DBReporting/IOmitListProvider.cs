/*
 * Contract supplying three omit containers: one for properties, one for paths, one for objects.
 */
using Ellavan.ADA.Common.EllavanLists;

namespace Ellavan.ADA.Common.DBReporting
{
    public interface IOmitListProvider
    {
        IOmitContainer GetPropertiesContainer();

        IOmitContainer GetPathContainer();

        IOmitContainer GetObjectContainer();
    }
}
