/*
 * Connects to a SQL Server instance on a background worker while a wait dialog is shown, then
 * checks that the server's protocol is enabled. The connection inputs and the resulting management
 * object travel through a private ConnectionJob that the worker callback fills in. CheckProtocol
 * makes the same call with an empty user name and password.
 */
using System;
using EllaVan.SqlServerManagement;
using EllaVan.SqlWizard.SharedData.Database.SqlServerManagement;
using System.Windows.Forms;
using EllaVanLib.BackgroundWork;
using EllaVan.SqlWizard;

internal sealed class SqlServerConnector : SqlServerManagementController
{
    public void CheckProtocol(IWin32Window ownerWindow, string progressText, string serverName)
    {
        CheckProtocolWithCredentials(ownerWindow, progressText, serverName, string.Empty, string.Empty);
    }

    /// <summary>
    /// The connect text is formatted with the server name and shown together with the caller's
    /// progress text. The job is read right after DoWork. If no management object was stored, the
    /// method throws ArgumentException instead of going on to the protocol check.
    /// </summary>
    public void CheckProtocolWithCredentials(IWin32Window ownerWindow, string progressText, string serverName, string userName, string password)
    {
        IBackgroundWorker<ConnectionJob> backgroundWorker = BackgroundWorkerCreator.Create<ConnectionJob>();
        
        string connectProgressText = string.Format(SqlServerManagementResources.ConnectToSQLServerText, serverName);
        backgroundWorker.ShowWaitProgress(progressText, connectProgressText, ownerWindow);

        ConnectionJob args = new ConnectionJob();
        args.SetServerName(serverName);
        args.SetLoginName(userName);
        args.SetPassword(password);

        backgroundWorker.DoWork(x =>
        {
            x.SetServerManagement(GetSqlServerManagement(x.GetServerName(), x.GetLoginName(), x.GetPassword()));
        },
        args);

        if (args.GetServerManagement() == null)
            throw new ArgumentException(string.Format(SqlServerManagementResources.ConnectToSQLServerError, serverName));

        CheckServerProtocolEnabled(ownerWindow, progressText, args.GetServerManagement());
    }

    /// <summary>
    /// Carries the server name and credentials into the worker lambda and carries back the
    /// ISqlServerManagement the lambda obtains.
    /// </summary>
    private sealed class ConnectionJob
    {
        private string serverName;

        private string loginName;

        private string password;

        private ISqlServerManagement serverManagement;

        public string GetServerName()
        {
            return this.serverName;
        }

        public void SetServerName(string serverName)
        {
            this.serverName = serverName;
        }

        public string GetLoginName()
        {
            return this.loginName;
        }

        public void SetLoginName(string loginName)
        {
            this.loginName = loginName;
        }

        public string GetPassword()
        {
            return this.password;
        }

        public void SetPassword(string password)
        {
            this.password = password;
        }

        public ISqlServerManagement GetServerManagement()
        {
            return this.serverManagement;
        }

        public void SetServerManagement(ISqlServerManagement serverManagement)
        {
            this.serverManagement = serverManagement;
        }
    }
}
