/*
 * Checks that the SQL Server named in the settings accepts remote connections and turns any
 * failure into a warning box. The public method wraps the private check in a try/catch. The check
 * has SqlServerConnector verify the server's protocol, using the owner window and caption, and
 * then waits through the supplied delegate until remote connections are allowed. Errors are not
 * rethrown, so callers carry on after the warning.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using EllaVan.SqlServerManagement;
using EllaVan.ChangeReporterConfigurator;
using EllaVan.SqlWizard.SharedData.Database.SqlServerManagement;

namespace EllaVan.SQLReportViewer{
  public static class SqlServerAllowRemoteConnectionsController {
    public static void CheckAllowRemoteConnectionsSqlServerSettings(IWin32Window owner, string caption, SQLReportingSettings settings, SqlServerManagementController.CheckRemoteConnections func) {
      try {

        CheckRemoteConnections(owner, caption, settings, func);
      }
      catch( Exception ex ) {
        string message = string.Format(SqlServerManagementResources.CannotCheckSQLServerRemoteConnections, settings.SQLServer, ex.Message);
        MessageBox.Show(owner, message, caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
      }
    }

    private static void CheckRemoteConnections(IWin32Window owner, string caption, SQLReportingSettings settings, SqlServerManagementController.CheckRemoteConnections func) {
      Trace.TraceInformation("CheckAllowRemoteConnectionsSqlServerSettings(): started");

      string sqlServer = settings.SQLServer;

      SqlServerConnector connector = new SqlServerConnector();
      connector.CheckProtocol(owner, caption, sqlServer);

      connector.WaitForRemoteConnectionsAllowed(func);

      Trace.TraceInformation("CheckAllowRemoteConnectionsSqlServerSettings(): finished");
    }
  }
}
