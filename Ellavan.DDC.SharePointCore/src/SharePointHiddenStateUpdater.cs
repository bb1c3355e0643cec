/*
 * Gives the SharePoint hidden-state updater its path helpers. A cached path is converted with its
 * raw type into SharePoint form, and a nested resolver hashes that converted path for SQL.
 */
using SharePointDcObjectPathTypeConvertor = Ellavan.DDC.SharePointCoreCommon.SharePointDcObjectPathTypeConvertor;

internal sealed partial class SharePointHiddenStateUpdater : Ellavan.DataClassification.Core.DataDiscoveryObjectsHiddenStateUpdater
{
  private static string ConvertPath(Ellavan.DataClassification.Core.IDcObjectTypesQueryBuilder queryBuilder, Ellavan.DataClassification.DataClassificationPathCache pathCache) => SharePointDcObjectPathTypeConvertor.ConvertTo(queryBuilder, pathCache.Path, pathCache.RawType);

  private sealed class SqlHashPathResolver
  {
    public Ellavan.DataClassification.Core.IDcObjectTypesQueryBuilder QueryBuilder;

    /// <summary>
    /// Hashes the converted SharePoint path rather than pathCache.Path itself, using whatever
    /// QueryBuilder holds at call time.
    /// </summary>
    internal string ComputeHash(Ellavan.DataClassification.DataClassificationPathCache pathCache) => Ellavan.DataClassification.Core.SqlHashConvertor.ConvertTo(ConvertPath(QueryBuilder, pathCache));
  }
}
