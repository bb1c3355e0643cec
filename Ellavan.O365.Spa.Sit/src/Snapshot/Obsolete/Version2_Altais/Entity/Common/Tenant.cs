/*
 * Holds tenant-wide sharing and claim settings and converts them to and from a nine-column CSV
 * row. Header, ConvertToCsv and ConvertFromCsv share one column order, ending with the three
 * sharing enums written as integers. Every value is fixed at construction except the two claim
 * flags, which have setters. A row written later therefore reflects any change made to those flags
 * after the object was built.
 */
using System;
using Ellavan.Spa.Common;
using Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version2_Altais.Entity.Enums;

namespace Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version2_Altais.Entity.Common
{
  internal class Tenant
  {

    private readonly string _url;

    private readonly string _name;

    private readonly string _id;

    /// <summary>
    /// Not readonly, unlike most fields here, because ShowAllUsersClaim can reassign it after
    /// construction, and ShowEveryoneClaim below works the same way.
    /// </summary>
    private bool _showAllUsersClaim;

    private bool _showEveryoneClaim;

    private readonly bool _allowGuestsToAccessO365GroupContent;

    private readonly SharingCapabilities _sharingCapabilities;

    /// <summary>
    /// Uses the same SharingCapabilities enum as the field above, but it is stored, written and
    /// read as its own column.
    /// </summary>
    private readonly SharingCapabilities _odbSharingCapabilities;

    private readonly SharingDomainRestrictionMode _sharingDomainRestrictionMode;

    public Tenant(string url,
                  string name,
                  string id,
                  bool showAllUsersClaim,
                  bool showEveryoneClaim,
                  bool allowGuestsToAccessO365GroupContent,
                  SharingCapabilities sharingCapabilities,
                  SharingCapabilities odbSharingCapabilities,
                  SharingDomainRestrictionMode sharingDomainRestrictionMode) {
      _url = url;
      _name = name;
      _id = id;
      // These two flags are assigned through the property setters rather than the fields. The
      // setters only store the value, so the result is the same.
      ShowAllUsersClaim = showAllUsersClaim;
      ShowEveryoneClaim = showEveryoneClaim;
      _allowGuestsToAccessO365GroupContent = allowGuestsToAccessO365GroupContent;
      _sharingCapabilities = sharingCapabilities;
      _odbSharingCapabilities = odbSharingCapabilities;
      _sharingDomainRestrictionMode = sharingDomainRestrictionMode;
    }

    /// <summary>
    /// Column titles come from property names through nameof, so the eighth title is
    /// "ODBSharingCapabilities" and not the field name.
    /// </summary>
    private static readonly string _header = CsvHelper.Join(nameof(Url),
                                                            nameof(Name),
                                                            nameof(Id),
                                                            nameof(ShowAllUsersClaim),
                                                            nameof(ShowEveryoneClaim),
                                                            nameof(AllowGuestsToAccessO365GroupContent),
                                                            nameof(SharingCapabilities),
                                                            nameof(ODBSharingCapabilities),
                                                            nameof(SharingDomainRestrictionMode));

    public string Url => _url;

    public string Name => _name;

    public string Id => _id;

    public bool ShowAllUsersClaim {
      get => _showAllUsersClaim;
      set => _showAllUsersClaim = value;
    }

    public bool ShowEveryoneClaim {
      get => _showEveryoneClaim;
      set => _showEveryoneClaim = value;
    }

    public bool AllowGuestsToAccessO365GroupContent => _allowGuestsToAccessO365GroupContent;

    public SharingCapabilities SharingCapabilities => _sharingCapabilities;

    public SharingCapabilities ODBSharingCapabilities => _odbSharingCapabilities;

    public SharingDomainRestrictionMode SharingDomainRestrictionMode => _sharingDomainRestrictionMode;

    /// <summary>
    /// Booleans are written as "True" or "False" and each enum as its underlying integer. For
    /// example, a SharingCapabilities value whose underlying number is 2 is written as "2".
    /// </summary>
    public static string ConvertToCsv(Tenant source) {
      return CsvHelper.Join(source.Url,
                            source.Name,
                            source.Id,
                            source.ShowAllUsersClaim.ToString(),
                            source.ShowEveryoneClaim.ToString(),
                            source.AllowGuestsToAccessO365GroupContent.ToString(),
                            ((int) source.SharingCapabilities).ToString(),
                            ((int) source.ODBSharingCapabilities).ToString(),
                            ((int) source.SharingDomainRestrictionMode).ToString());
    }

    public static Tenant ConvertFromCsv(string csv) {
      // Nine tokens are read back by index in the header's order: three strings, then three
      // booleans through bool.Parse, then three enums cast from int.Parse. A malformed boolean or
      // number throws, and the enum casts do not check that the value is defined.
      var tokens = CsvHelper.Split(csv, 9);
      return new Tenant(tokens[0],
                        tokens[1],
                        tokens[2],
                        bool.Parse(tokens[3]),
                        bool.Parse(tokens[4]),
                        bool.Parse(tokens[5]),
                        (SharingCapabilities) int.Parse(tokens[6]),
                        (SharingCapabilities) int.Parse(tokens[7]),
                        (SharingDomainRestrictionMode) int.Parse(tokens[8]));
    }

    public static string Header => _header;
  }
}
