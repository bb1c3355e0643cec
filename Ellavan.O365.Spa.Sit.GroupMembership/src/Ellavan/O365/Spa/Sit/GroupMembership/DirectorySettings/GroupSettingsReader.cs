/*
 * Configures the per-object settings reader with the v1.0 API and a settings path under a given
 * group.
 */
using System;
using Common.Logging;
using Ellavan.O365.Spa.AzureApi;
using Ellavan.O365.Spa.AzureApi.GraphApi;

namespace Ellavan.O365.Spa.Sit.GroupMembership.DirectorySettings {
  public class GroupSettingsReader: DirectoryObjectSettingsReaderBase {
    public GroupSettingsReader(
        ICloudConnection conn,
        String msGraphUrl,
        ILog trace) : base(conn, msGraphUrl, trace) {
    }

    protected override MsGraphApiVersion GetMsGraphApiVersion() {
      return MsGraphApiVersion.Version1dot0;
    }
    
    /// <summary>
    /// Example: aadObjectId "abc" gives "groups/abc/settings"; the id is inserted exactly as
    /// passed, without encoding.
    /// </summary>
    protected override String GetRelativePath(String aadObjectId) {
      return String.Format("groups/{0}/settings", aadObjectId);
    }
  }
}
