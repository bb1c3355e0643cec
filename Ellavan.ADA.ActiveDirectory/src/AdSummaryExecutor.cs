using Ellavan.ADA.ActiveDirectory;
using Ellavan.ADA.ActiveDirectory.Workflow;
using Ellavan.ADA.DirSyncMatcher;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;

/// <summary>
/// Runs the AD Summary workflow for a scope.
/// </summary>
internal sealed class AdSummaryExecutor : SynchronizedWorkflowExecutor
{
    private readonly ActiveDirectorySettings _settings;
    private readonly AdCollectorSettings _matcherSettings;
    private readonly ILogger _logger;
    private readonly string _lastSnapshotName;

    /// <summary>
    /// Initializes new instance.
    /// </summary>
    /// <param name="settings">Collection settings.</param>
    /// <param name="matcherSettings">AdSummary Matching settings.</param>
    /// <param name="logger">Logger.</param>
    /// <param name="lastSnapshotName">Last summary dump name.</param>
    public AdSummaryExecutor(ActiveDirectorySettings settings, AdCollectorSettings matcherSettings, ILogger logger, string lastSnapshotName)
        : base(settings.ScopeSettings.Id, ResourceStrings.GetString(536769007))
    {
        // All values are kept as given and used only when the workflow is created; the base
        // constructor already dereferences settings, so a null settings fails here.
        _settings = settings;
        _matcherSettings = matcherSettings;
        _logger = logger;
        _lastSnapshotName = lastSnapshotName;
    }

    /// <summary>
    /// Creates AdSummary workflow.
    /// </summary>
    /// <returns>New workflow.</returns>
    protected override IWorkflow CreateWorkflow()
    {
        // A new manager and workflow are built on every call, so each run reads the settings and
        // snapshot name held by this executor.
        var manager = new AdSummaryWorkflowManager(_settings, _matcherSettings, _lastSnapshotName, _logger);
        return manager.CreateSummaryWorkflow();
    }
}
