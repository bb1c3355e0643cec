/*
 * Signs in through PowerShell and returns an auxiliary cache record for the service principal. It
 * sets up the AzureAD module, checks prerequisites, then verifies the module with the given
 * credentials. throwException decides whether a failure throws or returns null, and the PowerShell
 * helper is disposed on every path out.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Security;

namespace Ellavan.Common.AzureApiHelper.AzureADConnectionFactory
{
    public class PowershellAzureAdHelper
    {
        public static AzureAuxiliaryCacheRecord GetServicePrincipalInPowershell(string userName, SecureString userPwd, bool throwException)
        {
            Trace.TraceInformation("PowershellHelper::GetServicePrincipalInPowershell() : Get service principal with user: "
                    + userName + "; throwException=" + throwException.ToString());
            using (PowershellHelper ps = new PowershellHelper())
            {
                // A failed module setup returns null even when throwException is true.
                if (!ps.TrySetupAzureADModuleGlobalAdminV2())
                {
                    string message = "Prerequisites verifying is not possible.";
                    Trace.TraceInformation(message);
                    return null;
                }

                var prereqResult = Ellavan.Common.AzureApiHelper.AzureADPrerequsites.AzureAdPrerequisitesManager.GetListAbsentPrereqs();

                // A null list is treated like an empty one, meaning nothing is missing.
                if ((prereqResult != null) && (prereqResult.Count > 0))
                {
                    Trace.TraceInformation($"PowershellHelper::GetServicePrincipalInPowershell() : Prerequisites are not fulfilled: ");

                    if (throwException)
                    {
                        // Each missing item goes on its own line, indented three spaces.
                        string errorMessage = string.Format(Resource.PREREQ_ERROR,
                            string.Join(Environment.NewLine, prereqResult.Select(p => @"   " + p).ToArray()));

                        Trace.TraceWarning($"PowershellHelper::GetServicePrincipalInPowershell() : " + errorMessage);
                        throw new AzureAdPowershellPrerequisitesException(errorMessage);
                    }
                    else
                    {
                        return null;
                    }
                }

                if (ps.VerifyPowershellModule(userName, userPwd, throwException))
                {
                    Trace.TraceInformation($"PowershellHelper::GetServicePrincipalInPowershell() : Powershell operation was successful");
                    return ps.CreateAuxiliaryCacheRecord();
                }
                else
                {
                    Trace.TraceInformation($"PowershellHelper::GetServicePrincipalInPowershell() : Powershell operation failed");

                    if (throwException)
                    {
                        // The helper's last exception is thrown when there is one; otherwise a
                        // generic unexpected-error exception is raised.
                        if (ps.GetLastException() != null)
                        {
                            Trace.TraceInformation("PowershellHelper::GetServicePrincipalInPowershell() : Error: " + ps.GetLastException().Message);
                            throw ps.GetLastException();
                        }

                        Trace.TraceError($"PowershellHelper::GetServicePrincipalInPowershell() : Uknown Powershell error.");
                        throw new Exception(Ellavan.Common.AzureApi.Resources.AzureAPIResources.AzureUnexpectedError);
                    }

                    // Without throwException, a failed verification shows up only as null.
                    return null;
                }
            }
        }
    }
}
