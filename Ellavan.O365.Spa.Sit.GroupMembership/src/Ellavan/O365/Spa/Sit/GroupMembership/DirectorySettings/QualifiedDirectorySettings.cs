/*
 * Holds shared, read-only descriptions of two boolean settings in the "Group.Unified" template,
 * ready to pass to QualifiedSettingReader.
 */
namespace Ellavan.O365.Spa.Sit.GroupMembership.DirectorySettings {
  public static class QualifiedDirectorySettings {
    /// <summary>
    /// Both entries name the same template, so reading either one fetches that template's settings;
    /// only the setting name differs.
    /// </summary>
    private static readonly QualifiedSetting allowGuestsToAccessO365GroupContentSetting = 
        new QualifiedSetting("Group.Unified", "AllowGuestsToAccessGroups", typeof (bool));
    
    private static readonly QualifiedSetting allowToAddGuestsToO365GroupSetting =
      new QualifiedSetting("Group.Unified", "AllowToAddGuests", typeof (bool));

    public static QualifiedSetting AllowGuestsToAccessO365GroupContent {
      get { return allowGuestsToAccessO365GroupContentSetting; }
    }

    public static QualifiedSetting AllowToAddGuestsToO365Group {
      get { return allowToAddGuestsToO365GroupSetting; }
    }
  }
}
