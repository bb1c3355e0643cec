/*
 * Supplies omit containers for properties, paths and objects, each taken from one
 * ListContainersLoader created per domain name.
 */
using Ellavan.ADA.Common.EllavanLists;

namespace Ellavan.ADA.Common.DBReporting
{
  public class DefaultSitOmitListProvider : IOmitListProvider
  {
    private readonly ListContainersLoader _listContainersLoader;

    public DefaultSitOmitListProvider(string domainName)
    {
      this._listContainersLoader = new ListContainersLoader(domainName, null);
    }

    public IOmitContainer GetPropertiesContainer()
    {
      return this._listContainersLoader.OmitPropertyContainer();
    }

    public IOmitContainer GetPathContainer()
    {
      // The path container comes from the loader's UI variant, unlike the other two.
      return this._listContainersLoader.UiOmitPathContainer();
    }

    public IOmitContainer GetObjectContainer()
    {
      return this._listContainersLoader.OmitObjectContainer();
    }
  }
}
