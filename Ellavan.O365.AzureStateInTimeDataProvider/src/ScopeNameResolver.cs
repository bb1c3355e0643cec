/*
 * Resolves the name of an audited scope. It loads that scope's common settings for one monitoring
 * plan from the configuration server, then asks the Azure AD naming handler, rooted at the
 * short-term archive path, for a valid scope name.
 */
using Ellavan.AuditCore;
using Ellavan.AuditCore.ConfigServer;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.AuditCoreHelpers.ConfigServerHelpers;
using Ellavan.O365.AzureAd;
using Ellavan.O365.AzureAd.Snapshot;
using System;

internal sealed class ScopeNameResolver
{
    private readonly Guid _monitoringPlanGuid;
    private readonly CommonSettings _commonSettings;
    private readonly string _storagePath;

    public ScopeNameResolver(Guid monitoringPlanGuid, CommonSettings commonSettings)
    {
        _monitoringPlanGuid = monitoringPlanGuid;
        _commonSettings = commonSettings;

        var snapshotPathManager = new RepositoryAzureAdPathManager(_commonSettings.AuditArchive.ShortTermArchivePath);
        _storagePath = snapshotPathManager.GetStatusDirectoryPath();
    }

    /// <summary>
    /// Each call builds new settings and a new naming handler, so nothing from a previous lookup is
    /// kept in this class.
    /// </summary>
    public string GetScopeName(Guid scopeGuid)
    {
        var scopeSettingsUpdater = new ScopeCommonSettingsUpdater(ConfigServerFactory.GetInstance(), _monitoringPlanGuid, scopeGuid);
        var scopeSettings = new ScopeCommonSettings();
        scopeSettingsUpdater.UpdateSettings(scopeSettings);

        var validScopeNamesGenerator = new AzureAdScopeNamingHandlerExternal(_commonSettings.AuditArchive.ShortTermArchivePath);
        var scopeName = validScopeNamesGenerator.GetValidScopeName(scopeSettings);

        return scopeName;
    }
}
