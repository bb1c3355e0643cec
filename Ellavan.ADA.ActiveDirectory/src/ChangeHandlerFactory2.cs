/*
 * Assembles the Active Directory change handler chain for one scope: a license handler and a
 * status handler, built from the scope's name and id, wrapped in a SafeCompositeChangeHandler with
 * the shared logger.
 */
using System;
using System.Collections.Generic;
using Ellavan.ADA.ActiveDirectory;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Logging;
using Ellavan.ADA.Workflow;
using Ellavan.ADA.Workflow.Common;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Auditing.Services.EllavanLogging;
// Ellavan.ADA.Common (011) has an IChangeHandler too (the LDAP entry handlers); the change handlers here are 026's.
using IChangeHandler = Ellavan.ADA.Workflow.IChangeHandler;

internal sealed class ChangeHandlerFactory2
{
    private readonly string applicationDataPath;
    private readonly ActiveDirectorySettings activeDirectorySettings;
    private readonly ILogger logger;

    public ChangeHandlerFactory2(ActiveDirectorySettings activeDirectorySettings, string applicationDataPath,
                                 ILogger logger)
    {
        this.applicationDataPath = applicationDataPath;
        this.activeDirectorySettings = activeDirectorySettings;
        this.logger = logger;
    }

    /// <summary>
    /// Builds a new handler list and composite on every call, so callers do not share handler
    /// instances.
    /// </summary>
    public IChangeHandler CreateHandler()
    {
        List<IChangeHandler> changeHandlers = new List<IChangeHandler>();

        // Licensing is keyed by scope name, the Active Directory audit system GUID and scope id.
        // It is added first, ahead of the status handler.
        changeHandlers.Add(new LicenseHandler(
            this.activeDirectorySettings.ScopeSettings.Name,
            new Guid(AuditSystemName.ActiveDirectory),
            this.activeDirectorySettings.ScopeSettings.Id));

        // The status handler stores its state under applicationDataPath for this scope name.
        changeHandlers.Add(new StatusChangeHandler(applicationDataPath, activeDirectorySettings.ScopeSettings.Name, ChangeProviderType.ActiveDirectory, logger));

        return new SafeCompositeChangeHandler(
            changeHandlers,
            ChangeProviderType.ActiveDirectory, logger, null);
    }
}
