/*
 * Declares a disposable provider of audit archive settings and per-container configurations, with
 * an event that is raised when the configuration changes.
 */
namespace Ellavan.Spa.Common.Sit.Deprecated.Configuration
{
    using System;
    using System.Collections.Generic;
    using Ellavan.Spa.Common.Sit.Deprecated.Configuration.Interfaces;

    public interface IConfigurationProvider : IDisposable
    {
        event EventHandler ConfigurationHasBeenChanged;

        IAuditArchiveSettings GetAuditArchiveSettings();

        IEnumerable<IContainerConfiguration> GetConfiguration();
    }
}
