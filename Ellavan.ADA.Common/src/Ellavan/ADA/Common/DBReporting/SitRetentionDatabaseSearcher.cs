/*
 * Collects reporting settings for every configured container. It reads each container's settings
 * from the config server and converts them to ReportingSettings.
 */
using System;
using System.Collections.Generic;
using System.Data;
using trc = System.Diagnostics.Trace;
using dm = Ellavan.AuditCoreHelpers.ConfigurationDataModel;
namespace Ellavan.ADA.Common.DBReporting
{
  public class SitRetentionDatabaseSearcher : ISitRetentionDatabaseSearcher
  {

    public List<ReportingSettings> GetReportingSettings()
    {
      IEnumerator<Guid> containerEnumerator;
      Guid containerId;
      List<ReportingSettings> settingsList = new List<ReportingSettings>();
      // Any exception ends the scan and is traced. The list is still returned, holding only the
      // settings gathered before the failure, possibly none.
      try
      {
        containerEnumerator = Ellavan.AuditCoreHelpers.ConfigurationDataModelHelpers.CommonContainerConfigurationHelper.GetAllContainers(null).GetEnumerator();
        try
        {
          while (containerEnumerator.MoveNext())
          {
            containerId = containerEnumerator.Current;
            dm::ReportingSettings commonSettings = new dm::ReportingSettings();
            // Each container gets a new settings object, which the updater fills in place, so no
            // values carry over from the previous container.
            new Ellavan.AuditCoreHelpers.ConfigServerHelpers.ReportingSettingsUpdater(Ellavan.AuditCore.ConfigServerFactory.GetInstance(), containerId).UpdateSettings(commonSettings);
            settingsList.Add(ReportingSettingsConverter.ConvertFromCommonReportingSettings(commonSettings));
            trc.TraceInformation(ResourceStrings.GetString(-1403028348), new object[] { commonSettings.Database });
          }
        }
        finally
        {
          if (containerEnumerator != null)
          {
            containerEnumerator.Dispose();
          }
        }
      }
      catch (Exception ex)
      {
        trc.TraceError(ResourceStrings.GetString(-1403028304), new object[] { ex });
      }
      return settingsList;
    }
  }
}
