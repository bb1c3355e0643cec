/*
 * Holds the two modes that decide which password-expiry and locked-out creators
 * GetAdditionalPropertiesCreator builds. Both are plain get/set properties with no validation.
 */
namespace Ellavan.ADA.Common.DBReporting
{
  public class SitUploadSettings
  {

    private PwdExpiringMode pwdExpiringMode;

    private LockedOutMode lockedOutMode;

    public PwdExpiringMode PwdExpiringMode
    {
      get
      {
        return pwdExpiringMode;
      }
      set
      {
        pwdExpiringMode = value;
      }
    }

    public LockedOutMode LockedOutMode
    {
      get
      {
        return lockedOutMode;
      }
      set
      {
        lockedOutMode = value;
      }
    }
  }
}
