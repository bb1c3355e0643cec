/*
 * Reads group settings templates through the v1.0 Graph API at "settings/groups/templates", the
 * path taken from the GroupSettingsTemplate model.
 */
using Common.Logging;
using Ellavan.O365.Spa.AzureApi;
using Ellavan.O365.Spa.AzureApi.GraphApi;
using Ellavan.O365.Spa.Sit.GroupMembership.DirectorySettings.Graph.Model;

namespace Ellavan.O365.Spa.Sit.GroupMembership.DirectorySettings {
  public class GroupSettingsTemplateReader: DirectorySettingsTemplateReaderBase {
    /// <summary>
    /// Evaluated once when the type initializes, so every instance and every call uses the same
    /// path string.
    /// </summary>
    protected static readonly string RelativePath = new GroupSettingsTemplate().RelativePath;

    public GroupSettingsTemplateReader(
        ICloudConnection conn,
        string msGraphUrl,
        ILog trace) : base(conn, msGraphUrl, trace) {
    }

    protected override MsGraphApiVersion GetMsGraphApiVersion() {
      return MsGraphApiVersion.Version1dot0;
    }

    protected override string GetRelativePath() {
      return RelativePath;
    }
  }
}
