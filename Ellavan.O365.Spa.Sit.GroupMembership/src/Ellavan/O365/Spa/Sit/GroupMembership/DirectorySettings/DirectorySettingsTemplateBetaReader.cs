/*
 * Reads directory settings templates through the beta Graph API, at the relative path
 * "settings/templates" taken from the DirectorySettingsTemplate model.
 */
using Common.Logging;
using Ellavan.O365.Spa.AzureApi;
using Ellavan.O365.Spa.AzureApi.GraphApi;
using Ellavan.O365.Spa.Sit.GroupMembership.DirectorySettings.Graph.Model;

namespace Ellavan.O365.Spa.Sit.GroupMembership.DirectorySettings {
  public class DirectorySettingsTemplateBetaReader : DirectorySettingsTemplateReaderBase {
    /// <summary>
    /// Computed once per type from a throwaway model instance, so the path is defined in one place,
    /// the model's RelativePath.
    /// </summary>
    protected static readonly string RelativePath = new DirectorySettingsTemplate().RelativePath;

    public DirectorySettingsTemplateBetaReader(
        ICloudConnection conn,
        string msGraphUrl,
        ILog trace) : base(conn, msGraphUrl, trace) {
    }

    protected override MsGraphApiVersion GetMsGraphApiVersion() {
      return MsGraphApiVersion.VersionBeta;
    }

    protected override string GetRelativePath() {
      return RelativePath;
    }
  }
}
