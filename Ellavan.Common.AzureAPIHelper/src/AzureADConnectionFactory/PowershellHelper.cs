// Written from its caller (PowershellAzureAdHelper): finds or makes, through the MSOnline PowerShell
// module of Ellavan.Common.Powershell (052), the tenant's service principal whose password
// ServicePrincipalSecurityHelper derives from the tenant id. Without PowerShell (here) the setup
// check fails and the caller's "not possible" path runs.
using System;
using System.Diagnostics;
using System.Linq;
using System.Security;
using Ellavan.Common.Powershell;
using Ellavan.Common.Powershell.AzureAD;

namespace Ellavan.Common.AzureApiHelper.AzureADConnectionFactory
{
    public class PowershellHelper : IDisposable
    {
        private IPowershellConnection _connection;
        private Exception _lastException;
        private AzureAuxiliaryCacheRecord _record;

        /// <summary>False when no PowerShell session can be started.</summary>
        public bool TrySetupAzureADModuleGlobalAdminV2()
        {
            try
            {
                AzureADPowershellConnection.IsMsOnlineModuleInstalled();
                return true;
            }
            catch (Exception e)
            {
                _lastException = e;
                Trace.TraceInformation("PowershellHelper: PowerShell is not available: " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Signs in as the user and finds the tenant's service principal, making it when missing.
        /// A failure is kept for GetLastException and gives false.
        /// </summary>
        public bool VerifyPowershellModule(string userName, SecureString userPwd, bool throwException)
        {
            try
            {
                var connection = (AzureADConnection)AzureADPowershellConnection.Create(userName, SecureStringServices.SecureStringToString(userPwd));
                _connection = connection;
                connection.Open();
                Guid tenantId = connection.TenantId;
                if (tenantId == Guid.Empty)
                {
                    throw new Exception(Ellavan.Common.AzureApi.Resources.AzureAPIResources.AzureUnexpectedError);
                }

                string spn = ServicePrincipalSecurityHelper.CreateServiceSpn(tenantId);
                string appId = Run(@"Get-MsolServicePrincipal", new PowershellCommandParameter("ServicePrincipalName", spn));
                if (string.IsNullOrEmpty(appId))
                {
                    appId = Run(@"New-MsolServicePrincipal",
                        new PowershellCommandParameter("ServicePrincipalNames", new[] { spn }),
                        new PowershellCommandParameter("DisplayName", spn),
                        new PowershellCommandParameter("Type", "Password"),
                        new PowershellCommandParameter("Value", ServicePrincipalSecurityHelper.CreateServicePrincipalPassword(spn)));
                }

                _record = new AzureAuxiliaryCacheRecord
                {
                    tenantId = tenantId.ToString(),
                    tenantName = TenantUtils.ExctractTenantFromUserName(userName),
                    serviceAppId = appId
                };
                return !string.IsNullOrEmpty(appId);
            }
            catch (Exception e)
            {
                _lastException = e;
                Trace.TraceInformation("PowershellHelper: service principal not available: " + e.Message);
                return false;
            }
        }

        /// <summary>The application id of the first object the command returns.</summary>
        private string Run(string commandText, params PowershellCommandParameter[] parameters)
        {
            using (var command = _connection.CreateCommand())
            {
                command.CommandText = commandText;
                foreach (var parameter in parameters)
                {
                    command.Parameters.Add(parameter);
                }
                var first = command.Execute()?.FirstOrDefault();
                return first?.Properties["AppPrincipalId"]?.Value?.ToString();
            }
        }

        public AzureAuxiliaryCacheRecord CreateAuxiliaryCacheRecord()
        {
            return _record;
        }

        public Exception GetLastException()
        {
            return _lastException;
        }

        public void Dispose()
        {
            _connection?.Dispose();
            _connection = null;
        }
    }

    [Serializable]
    public class AzureAdPowershellPrerequisitesException : Exception
    {
        public AzureAdPowershellPrerequisitesException(string message) : base(message)
        {
        }
    }
}
