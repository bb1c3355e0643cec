namespace Ellavan.DDC.SharePointCore
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using DataClassification;
  using DataClassification.Core;

  /// <summary>
  /// Maps SharePoint objects to the farm items of a monitoring plan (written from its caller,
  /// SharePointMonitoringPlanItemEqualityComparerFactory): an object belongs to the item whose URL
  /// it is, or else to the first item whose URL it lies under, ignoring case and a closing "/".
  /// </summary>
  public class SharePointItemMappingSourceEqualityComparer : MonitoringPlanItemsMappingEqualityComparer
  {
    private static readonly UrlComparer Urls = new UrlComparer();

    public SharePointItemMappingSourceEqualityComparer() : base(Urls)
    {
    }

    protected override MonitoringPlanItem InternalMonitoringPlanItem(DataClassificationObject dcObject, IEnumerable<MonitoringPlanItem> items)
    {
      return items.FirstOrDefault(p => Urls.Equals(p, dcObject.PageUrl)) ?? items.FirstOrDefault(p => Urls.Contains(p, dcObject.PageUrl));
    }

    protected override bool InternalHasSupportedSource(DataClassificationObject dcDataSource, MonitoringPlanItem item)
    {
      return Urls.Equals(item, dcDataSource.PageUrl) || Urls.Contains(item, dcDataSource.PageUrl);
    }

    private sealed class UrlComparer : IMonitoringPlanItemEqualityComparer
    {
      public bool Equals(MonitoringPlanItem item, string source)
      {
        return string.Equals(Trim(item.Value), Trim(source), StringComparison.OrdinalIgnoreCase);
      }

      public bool Contains(MonitoringPlanItem item, string source)
      {
        return source != null && item.Value != null && source.StartsWith(Trim(item.Value) + "/", StringComparison.OrdinalIgnoreCase);
      }

      private static string Trim(string url) => url?.TrimEnd('/');
    }
  }
}
