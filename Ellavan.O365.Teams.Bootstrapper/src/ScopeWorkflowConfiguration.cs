/*
 * Supplies the workflow configuration for one scope and scope item, and overrides the logger so
 * that it writes to a file built from the scope id and the short-term audit archive path.
 */
using System;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.O365.AzureAd;
using Ellavan.O365.AzureAd.Workflow;

internal sealed class ScopeWorkflowConfiguration : Office365WorkflowConfiguration
{
    private ILogger m_Logger;

    public ScopeWorkflowConfiguration(Guid scopeId, Guid scopeItemId)
        : base(scopeId, scopeItemId)
    {
    }

    public override ILogger Logger
    {
        get
        {
            // The logger is created on the first read, so the settings are only read when a logger
            // is needed; later reads return the same instance.
            if (m_Logger == null)
            {
                TeamsLoggingManager loggingManager = new TeamsLoggingManager(Configuration.ScopeSettings.Id, Configuration.CommonSettings.AuditArchive.ShortTermArchivePath);
                m_Logger = new ServiceLogger(loggingManager.CreateFilePath(), false);
            }
            return m_Logger;
        }
    }
}
