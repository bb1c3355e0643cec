/*
 * Wraps state-in-time session queries and renames for one reporting database. The constructor
 * converts the supplied reporting settings and builds a SQL impersonator from their credentials.
 * Session lookups and renames go through DbOperator, and Dispose closes the connection held in
 * _sitOperator.
 */
using Ellavan.Auditing.StateInTime;
using Ellavan.AuditCoreHelpers;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Common.Services.Impersonation;
using Ellavan.Common.StateInTimeUpload;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Ellavan.ADA.Common.DBReporting
{
  public partial class ContainerRenameStateInTimeManager : IDisposable
  {
    public static int[] ProductCodes;
    private readonly ReportingSettings _svsInstance;
    private readonly IImpersonator _impersonator;
    private SessionDatabaseOperator _sitOperator;

    public ContainerRenameStateInTimeManager(Ellavan.AuditCoreHelpers.ConfigurationDataModel.ReportingSettings reportingSettings)
    {
      this._svsInstance = ReportingSettingsConverter.ConvertFromCommonReportingSettings(reportingSettings);
      // The converted settings, not the argument, supply the credentials for this impersonator.
      this._impersonator = ImpersonationFactory.CreateSqlImpersonator(this._svsInstance.UserName, this._svsInstance.Password, this._svsInstance.WindowsAuthentication);
    }

    public List<IManagedObjectConfSession> GetSessions(int productCode)
    {
      List<IManagedObjectConfSession> sessionsByProductCode = this.DbOperator.GetSessionsByProductCode(productCode);
      Trace.TraceInformation("GetSessionByProductCode: sessionList has {0} records", (object) sessionsByProductCode.Count);
      return sessionsByProductCode;
    }

    public void UpdateSessionsNames(string sManagedObject, string containerId)
    {
      // new Guid throws when containerId is null or not in a GUID format, before any database call
      // is made.
      this.DbOperator.UpdateSessionsNames(sManagedObject, new Guid(containerId));
    }

    public void Dispose()
    {
      // Clearing the field after closing makes a second call to Dispose do nothing.
      if (this._sitOperator == null)
        return;
      this._sitOperator.CloseConnection();
      this._sitOperator = null;
    }
  }
}
