// Written from its caller (PowershellAzureAdHelper): which prerequisites of the PowerShell path
// are missing on this machine.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Ellavan.Common.Powershell.AzureAD;

namespace Ellavan.Common.AzureApiHelper.AzureADPrerequsites
{
    public static class AzureAdPrerequisitesManager
    {
        public const string MsOnlineModuleName = "Microsoft Online Services module for Windows PowerShell (MSOnline)";

        /// <summary>Names of the missing prerequisites; empty when all are there.</summary>
        public static List<string> GetListAbsentPrereqs()
        {
            var absent = new List<string>();
            bool installed;
            try
            {
                installed = AzureADPowershellConnection.IsMsOnlineModuleInstalled();
            }
            catch (Exception e)
            {
                Trace.TraceInformation("AzureAdPrerequisitesManager: module check failed: " + e.Message);
                installed = false;
            }
            if (!installed)
            {
                absent.Add(MsOnlineModuleName);
            }
            return absent;
        }
    }
}
