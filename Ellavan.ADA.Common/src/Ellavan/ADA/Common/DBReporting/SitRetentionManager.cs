/*
 * Removes stored sessions for one product code when the managed object they point to can no longer
 * be found in configuration. Dispose closes the session operator if one is held.
 */
using System;
using System.Collections.Generic;
using Ellavan.AuditCore;
using Ellavan.AuditCoreHelpers.ConfigServerHelpers;
using trc = System.Diagnostics.Trace;
using cnth = Ellavan.ADA.Common.ConfigServerHelpers.ConfigServerNodeHelper;
using imp = Ellavan.Common.Services.Impersonation;
using st = Ellavan.Common.StateInTimeUpload;
namespace Ellavan.ADA.Common.DBReporting
{
  public partial class SitRetentionManager : ISitRetentionManager, IDisposable
  {

    private string connectionString;

    private imp::IImpersonator sqlImpersonator;

    private st::SessionDatabaseOperator sessionOperator;

    public SitRetentionManager(string ConnectionString, imp::IImpersonator impersonator)
    {
      connectionString = ConnectionString;
      sqlImpersonator = impersonator;
    }

    public void RetainSessions(int productCode)
    {
      trc.TraceInformation(ResourceStrings.GetString(-1403028450), new object[] { productCode });
      // Declared outside the loop so that the catch can trace the id that was being handled when
      // the failure happened.
      Guid managedObjectId = Guid.Empty;
      try
      {
        foreach (st::IManagedObjectConfSession confSession in GetSessions(productCode))
        {
          // A session is deleted when its ManagedObjectId does not parse as a GUID, or when
          // cnth.cnt returns null for the parsed id. Sessions whose id resolves are left alone.
          if (!Ellavan.Common.Services.GuidServices.TryParse(confSession.ManagedObjectId, out managedObjectId) || cnth.cnt(ConfigServerFactory.GetInstance(), managedObjectId) == null)
          {
            trc.TraceInformation(ResourceStrings.GetString(-1403028028), new object[] { confSession.SessionId, managedObjectId });
            // SessionId is cast to int for the delete call.
            DbOperator.DeleteSessionById((int)confSession.SessionId);
          }
        }
      }
      catch (Exception ex)
      {
        trc.TraceError(ResourceStrings.GetString(-1403028087), new object[] { managedObjectId, ex });
      }
      trc.TraceInformation(ResourceStrings.GetString(-1403028114), new object[] { productCode });
    }

    private List<st::IManagedObjectConfSession> GetSessions(int productCode)
    {
      List<st::IManagedObjectConfSession> sessions = DbOperator.GetSessionsByProductCode(productCode);
      trc.TraceInformation(ResourceStrings.GetString(-1403028205), new object[] { sessions.Count });
      return sessions;
    }

    /// <summary>
    /// Setting the field to null makes a second Dispose call do nothing.
    /// </summary>
    public void Dispose()
    {
      if (sessionOperator != null)
      {
        sessionOperator.CloseConnection();
        sessionOperator = null;
      }
    }
  }
}
