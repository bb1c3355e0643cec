/*
 * Declares common audited-system settings: an enabled flag, a Guid identifier and a container
 * name.
 */
namespace Ellavan.Spa.Common.Sit.Deprecated.Configuration.Interfaces
{    
    using System;

    public interface IAuditSystemCommonSettings
    {
        bool Enabled { get; }

        Guid Id { get;  }

        string ContainerName { get; }      
    }
}
