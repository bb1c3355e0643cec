/*
 * Returns a new settings object on each call, with both modes set to ByUserOnly.
 */
namespace Ellavan.ADA.Common.DBReporting
{
  public class SitUploadSettingsManager
  {

    public static SitUploadSettings GetSettings()
    {
      return new SitUploadSettings()
      {
        PwdExpiringMode = PwdExpiringMode.ByUserOnly,
        LockedOutMode = LockedOutMode.ByUserOnly
      };
    }
  }
}
