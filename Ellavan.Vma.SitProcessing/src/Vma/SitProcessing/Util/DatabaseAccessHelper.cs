/*
 * Holds SQL Server connection settings and builds a connection string from them. With integrated
 * security the configured user and password stay out of the string and instead create an
 * impersonation context, so database work should run through Impersonate to connect as that
 * Windows user. Dispose releases the context.
 */
using System;
using System.Data.SqlClient;
using System.Security;

using Ellavan.Common.SitLib.Management.Utils;
using Ellavan.Vma.Common;

namespace Ellavan.Vma.SitProcessing.Util
{
    public sealed class DatabaseAccessHelper : IDisposable
    {
        private readonly ImpersonationHelper m_impersonationHelper;
        private readonly (string sqlInstance, string sqlCatalog, bool integratedSecurity, string userId, SecureString password) cfg;

        public DatabaseAccessHelper((string sqlInstance, string sqlCatalog, bool integratedSecurity, string userId, SecureString password) configuration)
        {
            cfg = configuration;
            // SQL authentication gets no impersonation helper, which both Impersonate and Dispose
            // check for.
            m_impersonationHelper = configuration.integratedSecurity
                ? new ImpersonationHelper(configuration.userId, Common.Utils.Convert(configuration.password))
                : null;
        }

        public string GetSqlConnectionString()
        {
            var builder = new SqlConnectionStringBuilder
            {
                DataSource = cfg.sqlInstance,
                InitialCatalog = cfg.sqlCatalog,
                ApplicationName = "Ellavan Activity Monitor SIT_Processing Application"
            };

            if (cfg.integratedSecurity)
            {
                builder.IntegratedSecurity = true;
            }
            else
            {
                // Under SQL authentication the credentials go into the connection string, the
                // SecureString converted to plain text.
                builder.IntegratedSecurity = false;
                builder.UserID = cfg.userId;
                builder.Password = Common.Utils.Convert(cfg.password);
            }

            return builder.ConnectionString;
        }

        public void Impersonate(Action action)
        {
            if (m_impersonationHelper != null)
                m_impersonationHelper.Impersonate(action);
            else
                action();
        }

        public void Dispose()
        {
            m_impersonationHelper?.Dispose();
        }
    }
}
