using System;
using System.Runtime.Serialization;

namespace Ellavan.Common.Powershell.Installer
{
    /// <summary>
    /// The returned version is never null; unset or null reads as 0.0.0.0.
    /// </summary>
    [DataContract]
    public class ModuleInfo
    {
        public string Name { get; set; }
        
        public Guid Guid { get; set; }
        
        public Version Version
        {
            get => _version ?? new Version(0, 0, 0, 0);
            set => _version = value ?? new Version(0, 0, 0, 0);
        }
        
        private Version _version;
    }
}
