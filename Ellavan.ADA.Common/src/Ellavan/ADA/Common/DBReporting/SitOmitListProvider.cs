/*
 * Supplies the omit containers used when uploading to the database. Properties come from a
 * SIT-specific list folder when one is given and its sources pass the check, and otherwise from
 * the domain defaults. Paths and objects always come from the defaults.
 */
using System.IO;
using trc = System.Diagnostics.Trace;
using mk = Ellavan.ADA.Common.EllavanLists;
using pb = Ellavan.ADA.Common.Resources.UntranslatableRes;
namespace Ellavan.ADA.Common.DBReporting
{
  public class SitOmitListProvider : IOmitListProvider
  {

    private readonly mk::ListContainersLoader defaultListsLoader;

    private readonly mk::ListContainersLoader sitListsLoader;

    public SitOmitListProvider(string domainName, string sitOmitListsPath)
    {
      defaultListsLoader = new mk::ListContainersLoader(domainName, null);
      // With a null folder path, sitListsLoader stays null and GetPropertiesContainer falls back
      // to the default loader.
      if (sitOmitListsPath != null)
      {
        sitListsLoader = new mk::ListContainersLoader(domainName, sitOmitListsPath);
        // Two property list files are set up under the folder, each with its resource default
        // content.
        ListHelper.CreateDefaultList(Path.Combine(sitOmitListsPath, ResourceStrings.GetString(-1403034735)), pb.SitUploader_Omitproplist);
        ListHelper.CreateDefaultList(Path.Combine(sitOmitListsPath, ResourceStrings.GetString(-1403034696)), pb.SitUploader_Unomitproplist);
      }
    }

    public mk::IOmitContainer GetPropertiesContainer()
    {
      mk::IOmitContainer propertyContainer;
      if (sitListsLoader != null && sitListsLoader.CheckOmitPropertyContainerSources())
      {
        propertyContainer = sitListsLoader.OmitPropertyContainer();
      }
      else
      {
        propertyContainer = defaultListsLoader.OmitPropertyContainer();
      }
      // The mandatory keys are combined with whichever container was picked above, so they apply
      // in both branches.
      DotSeparatedItemParser mandatoryProperties = EllavanListFactory.LoadKeysFromString(pb.SitUploader_Unomitproplist_Mandatory);
      return new mk::CompositeOmitContainer(propertyContainer, mandatoryProperties, true);
    }

    public mk::IOmitContainer GetPathContainer()
    {
      return defaultListsLoader.UiOmitPathContainer();
    }

    public mk::IOmitContainer GetObjectContainer()
    {
      return defaultListsLoader.OmitObjectContainer();
    }
  }
}
