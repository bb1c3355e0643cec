/*
 * Holds one site collection's settings as a read-only record and converts it to and from a single
 * CSV row of eleven columns. Header, ConvertToCsv and ConvertFromCsv all use one column order: Id,
 * Url, Name, SharePointOnlineId and RootSiteId come first, then RestrictLimitedAccessPermissions,
 * then the five enum settings. In CSV the enums are stored as their integer values, while ToString
 * prints them by member name. Reading a row back works only while that order stays the same in all
 * three members.
 */
using System;
using System.Text;
using Ellavan.Spa.Common;
using Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version2_Altais.Entity.Enums;

namespace Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version2_Altais.Entity.Common
{
  internal class SiteCollection
  {

    private readonly int _siteId;

    private readonly string _siteUrl;

    private readonly string _name;

    private readonly string _sharePointOnlineId;

    /// <summary>
    /// Backs RootSiteId even though the constructor parameter and this field use a different name,
    /// so ConvertFromCsv passes the RootSiteId column through the siteCollectionProxiesSiteId named
    /// argument.
    /// </summary>
    private readonly int _siteCollectionProxiesSiteId;

    private readonly bool _restrictLimitedAccessPermissions;

    /// <summary>
    /// The enum fields from here on are stored exactly as given, and nothing checks that a value is
    /// a defined member of its enum.
    /// </summary>
    private readonly LockStatus _lockStatus;

    private readonly SiteCollectionType _type;

    private readonly SharingCapabilities _sharingCapabilities;

    private readonly DenyAddAndCustomizePages _denyAddAndCustomizePages;

    private readonly SharingDomainRestrictionMode _sharingDomainRestrictionMode;

    public SiteCollection(int siteId,
                          string siteUrl,
                          string name,
                          string sharePointOnlineId,
                          int siteCollectionProxiesSiteId,
                          bool restrictLimitedAccessPermissions,
                          LockStatus lockStatus,
                          SiteCollectionType type,
                          SharingCapabilities sharingCapabilities,
                          DenyAddAndCustomizePages denyAddAndCustomizePages,
                          SharingDomainRestrictionMode sharingDomainRestrictionMode) {
      _siteId = siteId;
      _siteUrl = siteUrl;
      _name = name;
      _sharePointOnlineId = sharePointOnlineId;
      _siteCollectionProxiesSiteId = siteCollectionProxiesSiteId;
      _restrictLimitedAccessPermissions = restrictLimitedAccessPermissions;
      _lockStatus = lockStatus;
      _type = type;
      _sharingCapabilities = sharingCapabilities;
      _denyAddAndCustomizePages = denyAddAndCustomizePages;
      _sharingDomainRestrictionMode = sharingDomainRestrictionMode;
    }

    public int Id => _siteId;

    public string Url => _siteUrl;

    public string Name => _name;

    public string SharePointOnlineId => _sharePointOnlineId;

    public int RootSiteId => _siteCollectionProxiesSiteId;

    public bool RestrictLimitedAccessPermissions => _restrictLimitedAccessPermissions;

    public LockStatus LockStatus => _lockStatus;

    public SiteCollectionType Type => _type;

    public SharingCapabilities SharingCapabilities => _sharingCapabilities;

    public DenyAddAndCustomizePages DenyAddAndCustomizePages => _denyAddAndCustomizePages;

    public SharingDomainRestrictionMode SharingDomainRestrictionMode => _sharingDomainRestrictionMode;

    /// <summary>
    /// Builds a multi-line text that starts with an empty line, followed by one "Property: [value]"
    /// line per property in column order. Unlike the CSV form, enums print here by member name, and
    /// a null string prints as empty brackets.
    /// </summary>
    public override string ToString() {
      return new StringBuilder()
          .AppendLine()
          .Append(nameof(Id))
          .AppendLine(": [" + Id + "]")
          .Append(nameof(Url))
          .AppendLine(": [" + Url + "]")
          .Append(nameof(Name))
          .AppendLine(": [" + Name + "]")
          .Append(nameof(SharePointOnlineId))
          .AppendLine(": [" + SharePointOnlineId + "]")
          .Append(nameof(RootSiteId))
          .AppendLine(": [" + RootSiteId + "]")
          .Append(nameof(RestrictLimitedAccessPermissions))
          .AppendLine(": [" + RestrictLimitedAccessPermissions + "]")
          .Append(nameof(LockStatus))
          .AppendLine(": [" + LockStatus + "]")
          .Append(nameof(Type))
          .AppendLine(": [" + Type + "]")
          .Append(nameof(SharingCapabilities))
          .AppendLine(": [" + SharingCapabilities + "]")
          .Append(nameof(DenyAddAndCustomizePages))
          .AppendLine(": [" + DenyAddAndCustomizePages + "]")
          .Append(nameof(SharingDomainRestrictionMode))
          .AppendLine(": [" + SharingDomainRestrictionMode + "]")
          .Append('}')
          .ToString();
    }

    /// <summary>
    /// Computed once, when the class is first used. Because of nameof, each column title is a
    /// property name such as Id or Url, so renaming a property changes the header text that gets
    /// written.
    /// </summary>
    private static readonly string _header = CsvHelper.Join(nameof(Id),
                                                            nameof(Url),
                                                            nameof(Name),
                                                            nameof(SharePointOnlineId),
                                                            nameof(RootSiteId),
                                                            nameof(RestrictLimitedAccessPermissions),
                                                            nameof(LockStatus),
                                                            nameof(Type),
                                                            nameof(SharingCapabilities),
                                                            nameof(DenyAddAndCustomizePages),
                                                            nameof(SharingDomainRestrictionMode));

    /// <summary>
    /// Numbers and the bool are written with ToString, and each enum as its underlying integer: Id
    /// 42 becomes "42" and RestrictLimitedAccessPermissions true becomes "True". Strings are passed
    /// to CsvHelper.Join unchanged, so any separator inside Url or Name is left to it.
    /// </summary>
    public static string ConvertToCsv(SiteCollection source) {
      return CsvHelper.Join(source.Id.ToString(),
                            source.Url,
                            source.Name,
                            source.SharePointOnlineId,
                            source.RootSiteId.ToString(),
                            source.RestrictLimitedAccessPermissions.ToString(),
                            ((int) source.LockStatus).ToString(),
                            ((int) source.Type).ToString(),
                            ((int) source.SharingCapabilities).ToString(),
                            ((int) source.DenyAddAndCustomizePages).ToString(),
                            ((int) source.SharingDomainRestrictionMode).ToString());
    }

    public static SiteCollection ConvertFromCsv(string csv) {
      // The count of eleven matches the columns ConvertToCsv writes, and token indices 0 to 10
      // below follow the same order.
      var tokens = CsvHelper.Split(csv, 11);
      // int.Parse and bool.Parse throw FormatException on text they cannot read, so one bad field
      // fails the whole row. bool.Parse accepts "True" or "False" in any letter case. The enum
      // casts accept any integer, so a number with no matching member is kept as it is rather than
      // rejected.
      return new SiteCollection(siteId: int.Parse(tokens[0]),
                                siteUrl: tokens[1],
                                name: tokens[2],
                                sharePointOnlineId: tokens[3],
                                siteCollectionProxiesSiteId: int.Parse(tokens[4]),
                                restrictLimitedAccessPermissions: bool.Parse(tokens[5]),
                                lockStatus: (LockStatus) int.Parse(tokens[6]),
                                type: (SiteCollectionType) int.Parse(tokens[7]),
                                sharingCapabilities: (SharingCapabilities) int.Parse(tokens[8]),
                                denyAddAndCustomizePages: (DenyAddAndCustomizePages) int.Parse(tokens[9]),
                                sharingDomainRestrictionMode: (SharingDomainRestrictionMode) int.Parse(tokens[10]));
    }

    public static string Header => _header;
  }
}
