/*
 * Holds one shared boolean setting description, "AllowToAddGuests" under the "Group.Unified.Guest"
 * template, for reading with QualifiedSettingReader.
 */
namespace Ellavan.O365.Spa.Sit.GroupMembership.DirectorySettings {
  public static class QualifiedGroupSettings {
    private static readonly QualifiedSetting allowToAddGuestsToO365GroupSetting =
      new QualifiedSetting("Group.Unified.Guest", "AllowToAddGuests", typeof (bool));

    public static QualifiedSetting AllowToAddGuestsToO365Group {
      get { return allowToAddGuestsToO365GroupSetting; }
    }
  }
}
