/*
 * Builds a ModuleInfo from a PowerShell result object by reading its Guid, Name and Version
 * properties.
 */
using System;
using System.Management.Automation;

namespace Ellavan.Common.Powershell.Installer
{
    static class PsModuleInfoConverter
    {
        public static ModuleInfo ConvertToPsModuleInfo(PSObject x)
        {
            var moduleInfo = new ModuleInfo
            {
                Guid = x.GetAttribute<Guid>("Guid"),
                Name = x.GetAttribute<string>("Name"),
            };
            Version version;
            // Version is read as any object and parsed from its text; if parsing fails,
            // moduleInfo.Version is left unset.
            if(Version.TryParse(x.GetAttribute<object>("Version").ToString(), out version))
            {
                moduleInfo.Version = version;
            }
            return moduleInfo;
        }
    }
}
