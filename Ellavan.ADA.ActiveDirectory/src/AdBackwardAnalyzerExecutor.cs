using Ellavan.ADA.ActiveDirectory;
using Ellavan.ADA.ActiveDirectory.Workflow;
using Ellavan.ADA.Common;
using Ellavan.ADA.DirSyncMatcher;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;

/// <summary>
/// Runs the AD backward analyzer workflow for a scope.
/// </summary>
internal sealed class AdBackwardAnalyzerExecutor : SynchronizedWorkflowExecutor
{
    private readonly ILogger _logger;
    private readonly ActiveDirectorySettings _settings;
    private readonly AdCollectorSettings _adCollectorSettings;
    /// <summary>
    /// Forwarded to the workflow manager to select the long- or short-term analysis.
    /// </summary>
    private readonly DataCollectionType _collectionType;
    private readonly string _timeString;

    /// <summary>
    /// Initializes new instance.
    /// </summary>
    /// <param name="settings">Collection settings.</param>
    /// <param name="adCollectorSettings">AD Summary DirSync Matching settings.</param>
    /// <param name="logger">Logger.</param>
    /// <param name="collectionType">Long- or Short- term collection.</param>
    /// <param name="timeString">last scan name.</param>
    public AdBackwardAnalyzerExecutor(ActiveDirectorySettings settings, AdCollectorSettings adCollectorSettings, ILogger logger, DataCollectionType collectionType, string timeString = null)
        : base(settings.ScopeSettings.Id, ResourceStrings.GetString(536770776))
    {
        _settings = settings;
        _adCollectorSettings = adCollectorSettings;
        _logger = logger;
        _collectionType = collectionType;
        // A null time string is stored as is and passed through to the workflow manager unchanged.
        _timeString = timeString;
    }

    /// <summary>
    /// Creates AdBackwardAnalyzer workflow.
    /// </summary>
    /// <returns>New workflow.</returns>
    protected override IWorkflow CreateWorkflow()
    {
        // A new manager is built per run, so the same executor can start the workflow repeatedly
        // with the values captured at construction.
        var manager = new AdBackwardAnalyzerWorkflowManager(_settings, _adCollectorSettings, _logger, _collectionType, _timeString);
        return manager.CreateWorkflow();
    }
}
