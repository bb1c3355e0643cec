/*
 * Serves license SKUs from a snapshot map keyed by object id, which the constructor builds with a
 * text converter backed by a newly created license manager. FindOne and FindAll search by the
 * first criterion only, and enumeration returns every entry of the map with no filtering.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Ellavan.Auditing.Services;
using Ellavan.Common.Services;
using Ellavan.O365.AzureAd.Licensing;

namespace Ellavan.O365.AzureAd.Snapshot
{
   public class LicenseStorage : SnapshotStorage<Sku>
   {
      private readonly AzureSnapshotInfo snapshotInfo;
      private readonly IFileDataMap<Guid, Sku> _objectIdMap;

      public LicenseStorage(AzureSnapshotInfo snapshotInfo)
      {
         this.snapshotInfo = snapshotInfo;

         var manager = AzureLicenseManager.Create();
         _objectIdMap = SnapshotObjectIdMapProvider.GetMap(snapshotInfo, new SkuObjectTextConverter(manager));
      }

      public override Sku FindOne(SearchRequest request)
      {
         return FindSkus(request, true).FirstOrDefault();
      }

      public override IEnumerable<Sku> FindAll(SearchRequest request)
      {
         return FindSkus(request, false);
      }

      private List<Sku> FindSkus(SearchRequest request, bool findFirst)
      {
         // Without criteria the result is an empty list rather than every SKU, so FindOne then
         // returns null.
         if (request.Criteria.Any())
         {
            return SnapshotStorageSearcher.SearchObjectId(_objectIdMap, request.Criteria.First(), findFirst);
         }

         return new List<Sku>();
      }

      public override IEnumerator<Sku> GetEnumerator()
      {
         return GetSkus().GetEnumerator();
      }

      private IEnumerable<Sku> GetSkus()
      {
         return _objectIdMap;
      }
   }
}
