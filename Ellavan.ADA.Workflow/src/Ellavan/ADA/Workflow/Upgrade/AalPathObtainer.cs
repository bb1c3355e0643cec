/*
 * Builds the path of a domain's .aal file by resolving the domain's NetBIOS name through the
 * shared DomainConfiguration singleton. The file name is the NetBIOS name plus ".aal", joined to
 * the repository base directory.
 */
using System;
using System.Diagnostics;
using System.IO;

using Ellavan.ADA.Common;

namespace Ellavan.ADA.Workflow.Upgrade
{
    public class AalPathObtainer
    {
        public string GetAalPath(string domainName, string repositoryBaseDirectory)
        {
            Trace.TraceInformation("AalPathObtainer.GetAalPath, domainName=" + domainName);
            
            string basePath;
            string domainNetbiosName;
            
            try
            {
                domainNetbiosName = Singleton<DomainConfiguration>.Instance.InitializeForestNoCatch(domainName);
                Trace.TraceInformation("Netbios name resolved, domainNetbiosName=" + domainNetbiosName);
            }
            catch (Exception e)
            {
                Trace.TraceError("AalPathObtainer.GetAalPath error, domainName={0}, error={1}", domainName, e);
                // A failed lookup is traced and rethrown with its stack intact, so callers never
                // receive a path built from an unresolved name.
                throw;
            }

            string aalFilename = domainNetbiosName + ".aal";
            // For example, base directory "D:\Repo" and NetBIOS name "DOM" give "D:\Repo\DOM.aal".
            basePath = Path.Combine(repositoryBaseDirectory, aalFilename);
            Trace.TraceInformation("AalPathObtainer.GetAalPath, aalPath=" + basePath);

            return basePath;
        }
    }
}
