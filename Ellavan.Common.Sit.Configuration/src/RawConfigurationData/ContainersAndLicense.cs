using Ellavan.AuditCore;
using System.Collections.Generic;

namespace Ellavan.Common.Sit.Configuration.RawConfigurationData
{
    /// <summary>
    /// License validity travels with the container nodes, so each caller sees the license state
    /// that was current when the nodes were read.
    /// </summary>
    public class ContainersAndLicense
    {
        #region Constructor

        public ContainersAndLicense(bool isLicenseValid, ICollection<IACNode> containerNodes)
        {
            this.isLicenseValid = isLicenseValid;
            // Kept by reference and not null-checked; the license flag says nothing about whether
            // containers exist.
            this.containerNodes = containerNodes;
        }
        #endregion
        #region Properties

        public bool IsLicenseValid => isLicenseValid;

        public ICollection<IACNode> ContainerNodes => containerNodes;
        #endregion
        
        #region Private fields

        private readonly bool isLicenseValid;
        private readonly ICollection<IACNode> containerNodes;
        #endregion
    }
}
