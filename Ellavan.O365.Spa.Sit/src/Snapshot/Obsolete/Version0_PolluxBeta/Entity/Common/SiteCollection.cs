/*
 * Keeps a site collection's id, url, name, online id, root site id, and its lock, sharing and
 * customization settings as values fixed at construction, and offers two text forms. ToString
 * builds a readable list of name = value pairs inside braces. ConvertToCsv and ConvertFromCsv
 * round-trip the ten values through a CSV line whose field positions both methods share. ToString
 * writes the enum settings by member name, but CSV writes them as integers, so only the CSV form
 * matches what ConvertFromCsv reads.
 */
using Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version0_PolluxBeta.Entity.Enums;
using System;
using System.Linq;
using System.Text;
using Ellavan.Spa.Common.Obsolete.Meissa_9_96;

namespace Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version0_PolluxBeta.Entity.Common
{
  internal class SiteCollection
  {
    private readonly int _id;
    private readonly string _url;
    private readonly string _name;
    private readonly string _sharePointOnlineId;
    private readonly int _rootSiteId;
    private readonly bool _restrictLimitedAccessPermissions;
    private readonly LockStatus _lockStatus;
    private readonly SiteCollectionType _type;
    private readonly SharingCapabilities _sharingCapabilities;
    private readonly DenyAddAndCustomizePages _denyAddAndCustomizePages;

    public SiteCollection(
      int id,
      string url,
      string name,
      string sharePointOnlineId,
      int rootSiteId,
      bool restrictLimitedAccessPermissions,
      LockStatus lockStatus,
      SiteCollectionType type,
      SharingCapabilities sharingCapabilities,
      DenyAddAndCustomizePages denyAddAndCustomizePages)
    {
      _id = id;
      _url = url;
      _name = name;
      _sharePointOnlineId = sharePointOnlineId;
      _rootSiteId = rootSiteId;
      _restrictLimitedAccessPermissions = restrictLimitedAccessPermissions;
      _lockStatus = lockStatus;
      _type = type;
      _sharingCapabilities = sharingCapabilities;
      _denyAddAndCustomizePages = denyAddAndCustomizePages;
    }

    public int Id => _id;
    public string Url => _url;
    public string Name => _name;
    public string SharePointOnlineId => _sharePointOnlineId;
    public int RootSiteId => _rootSiteId;
    public bool RestrictLimitedAccessPermissions => _restrictLimitedAccessPermissions;
    public LockStatus LockStatus => _lockStatus;
    public SiteCollectionType Type => _type;
    public SharingCapabilities SharingCapabilities => _sharingCapabilities;
    public DenyAddAndCustomizePages DenyAddAndCustomizePages => _denyAddAndCustomizePages;

    /// <summary>
    /// StringBuilder.Append on an enum field writes its member name, and on the bool it writes True
    /// or False. For example, a collection with Id 7 gives text that starts "{Id = 7, Url = "
    /// followed by its url.
    /// </summary>
    public override String ToString()
    {
      StringBuilder sb = new StringBuilder()
                        .Append("{")
                          .Append("Id = ")
                          .Append(_id)
                          .Append(", ")
                          .Append("Url = ")
                          .Append(_url)
                          .Append(", ")
                          .Append("Name = ")
                          .Append(_name)
                          .Append(", ")
                          .Append("SharePointOnlineId = ")
                          .Append(_sharePointOnlineId)
                          .Append(", ")
                          .Append("RootSiteId = ")
                          .Append(_rootSiteId)
                          .Append(", ")
                          .Append("RestrictLimitedAccessPermissions = ")
                          .Append(_restrictLimitedAccessPermissions)
                          .Append(", ")
                          .Append("LockStatus = ")
                          .Append(_lockStatus)
                          .Append(", ")
                          .Append("Type = ")
                          .Append(_type)
                          .Append(", ")
                          .Append("SharingCapabilities = ")
                          .Append(_sharingCapabilities)
                          .Append(", ")
                          .Append("DenyAddAndCustomizePages = ")
                          .Append(_denyAddAndCustomizePages)
                          .Append(", ")
                          .Append("}");
      return sb.ToString();
    }

    #region CSV
    /// <summary>
    /// Index order 0 to 9 must match ConvertFromCsv exactly. The four enums are cast to int before
    /// ToString, so a stored line holds numbers such as "0" instead of member names, which is what
    /// int.Parse on the reading side needs.
    /// </summary>
    public static String ConvertToCsv(SiteCollection siteCollection)
    {
      var fields = new String[10];
      fields[0] = siteCollection.Id.ToString();
      fields[1] = siteCollection.Url;
      fields[2] = siteCollection.Name;
      fields[3] = siteCollection.SharePointOnlineId;
      fields[4] = siteCollection.RootSiteId.ToString();
      fields[5] = siteCollection.RestrictLimitedAccessPermissions.ToString();
      fields[6] = ((int)siteCollection.LockStatus).ToString();
      fields[7] = ((int)siteCollection.Type).ToString();
      fields[8] = ((int)siteCollection.SharingCapabilities).ToString();
      fields[9] = ((int)siteCollection.DenyAddAndCustomizePages).ToString();

      return CsvHelper.Join(fields);

    }

    /// <summary>
    /// Each of the ten positions is parsed into the constructor argument of the same index. A
    /// non-numeric value at 0, 4 or 6 to 9 makes int.Parse throw, and anything other than True or
    /// False in any letter case at 5 makes bool.Parse throw. The strings at 1 to 3 are passed on
    /// just as the split returned them.
    /// </summary>
    public static SiteCollection ConvertFromCsv(String str)
    {
      var fields = CsvHelper.Split(str, 10);

      return new SiteCollection(int.Parse(fields[0]),
                                fields[1],
                                fields[2],
                                fields[3],
                                int.Parse(fields[4]),
                                bool.Parse(fields[5]),
                                (LockStatus)int.Parse(fields[6]),
                                (SiteCollectionType)int.Parse(fields[7]),
                                (SharingCapabilities)int.Parse(fields[8]),
                                (DenyAddAndCustomizePages)int.Parse(fields[9]));
    }
    #endregion
  }
}
