using Ellavan.Common.Services.Security;
using Ellavan.Common.StateInTimeUpload;

namespace Ellavan.ADA.Common.DBReporting
{
    /// <summary>
    /// The session database operator of the state-in-time retention and rename managers (the other halves of
    /// these partial classes are lost): opened on first use on the reporting database, with the product's
    /// database timeouts; Dispose closes it.
    /// </summary>
    public partial class SitRetentionManager
    {
        private SessionDatabaseOperator DbOperator
        {
            get
            {
                if (sessionOperator == null)
                    sessionOperator = DatabaseToolsFactory.GetSitRetentionDatabaseOperator(SqlProvider.Name, connectionString, new ConnectionTimeoutSettings());
                return sessionOperator;
            }
        }
    }

    public partial class ContainerRenameStateInTimeManager
    {
        private SessionDatabaseOperator DbOperator
        {
            get
            {
                if (_sitOperator == null)
                {
                    string password = _svsInstance.Password == null ? null : SecureStringServices.SecureStringToString(_svsInstance.Password);
                    string connectionString = DBServices.GetConnectionString(_svsInstance.SqlServerInstance, _svsInstance.Database, _svsInstance.WindowsAuthentication, _svsInstance.UserName, password);
                    _sitOperator = DatabaseToolsFactory.GetSitRetentionDatabaseOperator(SqlProvider.Name, connectionString, new ConnectionTimeoutSettings());
                }
                return _sitOperator;
            }
        }
    }

    internal static class SqlProvider
    {
        /// <summary>The ADO.NET provider of the reporting database (SQL Server).</summary>
        public const string Name = "System.Data.SqlClient";
    }
}
