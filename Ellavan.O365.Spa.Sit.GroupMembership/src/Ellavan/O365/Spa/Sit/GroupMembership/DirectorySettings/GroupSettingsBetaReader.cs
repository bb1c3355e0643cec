/*
 * Reads a group's settings like GroupSettingsReader, using the same "groups/{id}/settings" path,
 * but asks for the beta Graph API instead of v1.0.
 */
using System;
using Common.Logging;
using Ellavan.O365.Spa.AzureApi;
using Ellavan.O365.Spa.AzureApi.GraphApi;

namespace Ellavan.O365.Spa.Sit.GroupMembership.DirectorySettings {
  public class GroupSettingsBetaReader: GroupSettingsReader {
    public GroupSettingsBetaReader(
        ICloudConnection conn,
        String msGraphUrl,
        ILog trace) : base(conn, msGraphUrl, trace) {
    }

    protected override MsGraphApiVersion GetMsGraphApiVersion() {
      return MsGraphApiVersion.VersionBeta;
    }
  }
}
