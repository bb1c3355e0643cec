using System;

namespace Ellavan.Common.Powershell.Installer
{
    /// <summary>
    /// Describes a module by name and version range for building commands.
    /// </summary>
    public class InstallationInfo
    {
        public string Name { get; set; }
        
        public Version MinimumVersion
        {
            get => _minimumVersion ?? new Version(0, 0, 0, 0);
            set => _minimumVersion = value ?? new Version(0, 0, 0, 0);
        }
        
        /// <summary>
        /// May be null; no upper bound is substituted.
        /// </summary>
        public Version MaximumVersion { get; set; }
        
        private Version _minimumVersion;
    }
}
