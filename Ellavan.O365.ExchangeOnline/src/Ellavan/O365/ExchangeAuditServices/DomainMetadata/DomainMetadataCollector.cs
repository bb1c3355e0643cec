/*
 * Runs a script through the given PowerShell connection, looks on each returned object for a
 * member with one particular name, and copies that member's value into the organizational unit of
 * a new tenant metadata container. The container is then passed to the writer supplied to the
 * constructor.
 */
namespace Ellavan.O365.ExchangeAuditServices.DomainMetadata
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Management.Automation;
    using Ellavan.Common.Powershell;
    using Ellavan.Common.Services.IO;
    using Ellavan.O365.CloudServices.TenantMetadata;

    public class DomainMetadataCollector
    {
        public const string GetOrganizationConfigCmdlet = "Get-OrganizationConfig";
        private readonly IObjectWriter<TenantMetadataContainer> writer;

        public DomainMetadataCollector(IObjectWriter<TenantMetadataContainer> writer)
        {
            this.writer = writer;
        }

        public void Collect(IPowershellConnection connection)
        {
            TenantMetadataContainer container = new TenantMetadataContainer();
            ICollection<PSObject> source = null;
            using (IPowershellCommand command = connection.CreateCommand())
            {
                command.CommandText = global::p.da(-2100829632);
                command.IsScript = true;
                // The results are collected before the command is disposed, and they are read only
                // after the using block ends.
                source = command.Execute();
            }
            foreach (PSObject psObject in source)
            {
                PSMemberInfo info = Enumerable.FirstOrDefault<PSMemberInfo>(psObject.Members, delegate (PSMemberInfo x) {
                    return x.Name == global::p.da(-2100829609);
                });
                if (info != null)
                {
                    // Each matching object overwrites the earlier value, so the last match wins; a
                    // value that is not a string makes the cast throw.
                    container.OrganizationalUnit = (string) info.Value;
                }
            }
            // The container is written even when no object matched, with the unit left unset.
            this.writer.Write(container);
        }
    }
}
