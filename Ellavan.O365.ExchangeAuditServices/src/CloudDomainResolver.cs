/*
 * Reads the Exchange organization name over the PowerShell connection and returns it as the cloud
 * domain name in an Office365OrgMetadata.
 */
using System.Security.Principal;
using Ellavan.Common.Powershell;
using Ellavan.O365.ExchangeAuditServices.Validation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;

internal sealed class CloudDomainResolver
{

    public static Office365OrgMetadata GetOrganizationMetadata(IPowershellConnection connection)
    {
        var targetOrgMetadata = new Office365OrgMetadata();
        connection.Open();

        ICollection<PSObject> executeResult = null;
        using (var cmd = connection.CreateCommand())
        {
            cmd.CommandText = "Get-OrganizationConfig | Select Name";
            cmd.IsScript = true;
            executeResult = cmd.Execute();
        }

        var orgMetadatat = targetOrgMetadata;
        var properties = executeResult;


        // Every returned object that has a Name member overwrites the value, so with several
        // objects the last one wins. Objects without a Name member are skipped.
        foreach (var property in properties)
        {
            var memberInfo = property.Members.FirstOrDefault(m =>
                m.Name == "Name"
            );

            if (memberInfo != null)
            {
                orgMetadatat.CloudDomainName = (string)memberInfo.Value;
            }
        }

        // If no object yields a non-empty Name, the method throws instead of returning metadata
        // without a domain.
        if (string.IsNullOrEmpty(targetOrgMetadata.CloudDomainName))
            throw new Exception(ResourceStrings.GetResourceStringA());

        return targetOrgMetadata;
    }
}
