/*
 * Carries a tenant's url, name and id, two claim-display flags and two sharing settings, and
 * round-trips them through a seven-field CSV line. Unlike the other values, the two claim flags
 * are read-write properties. They can change after construction, and ConvertToCsv writes whatever
 * they hold at the time of the call.
 */
using Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version0_PolluxBeta.Entity.Enums;
using System;
using System.Linq;
using Ellavan.Spa.Common.Obsolete.Meissa_9_96;

namespace Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version0_PolluxBeta.Entity.Common
{
  internal class Tenant
  {
    private readonly string _url;
    private readonly string _name;
    private readonly string _id;
    private readonly SharingCapabilities _sharingCapabilities;
    private readonly SharingCapabilities _odbSharingCapabilities;

    public Tenant(string url,
      string name,
      string id,
      bool showAllUsersClaim,
      bool showEveryOneClaim,
      SharingCapabilities sharingCapabilities,
      SharingCapabilities odbSharingCapabilities)
    {
      _url = url;
      _name = name;
      _id = id;
      ShowAllUsersClaim = showAllUsersClaim;
      ShowEveryoneClaim = showEveryOneClaim;
      _sharingCapabilities = sharingCapabilities;
      _odbSharingCapabilities = odbSharingCapabilities;
    }

    public string Url => _url;
    public string Name => _name;
    public string Id => _id;
    public bool ShowAllUsersClaim { get; set; }
    public bool ShowEveryoneClaim { get; set; }
    public SharingCapabilities SharingCapabilities => _sharingCapabilities;
    public SharingCapabilities ODBSharingCapabilities => _odbSharingCapabilities;

    #region CSV

    public static String ConvertToCsv(Tenant tenant)
    {
      var fields = new String[7];
      fields[0] = tenant.Url;
      fields[1] = tenant.Name;
      fields[2] = tenant.Id;
      fields[3] = tenant.ShowAllUsersClaim.ToString();
      fields[4] = tenant.ShowEveryoneClaim.ToString();
      fields[5] = ((int)tenant.SharingCapabilities).ToString();
      fields[6] = ((int)tenant.ODBSharingCapabilities).ToString();

      return CsvHelper.Join(fields);
    }

    /// <summary>
    /// Positions 5 and 6 both parse to SharingCapabilities, so the type system cannot catch swapped
    /// positions in either method, and the two settings would be silently exchanged. For example,
    /// "1" at index 5 and "2" at index 6 restore SharingCapabilities from 1 and
    /// ODBSharingCapabilities from 2.
    /// </summary>
    public static Tenant ConvertFromCsv(String str)
    {
      var fields = CsvHelper.Split(str, 7);

      return new Tenant(fields[0],
                        fields[1],
                        fields[2],
                        bool.Parse(fields[3]),
                        bool.Parse(fields[4]),
                        (SharingCapabilities)int.Parse(fields[5]),
                        (SharingCapabilities)int.Parse(fields[6]));
    }
    #endregion
  }
}
