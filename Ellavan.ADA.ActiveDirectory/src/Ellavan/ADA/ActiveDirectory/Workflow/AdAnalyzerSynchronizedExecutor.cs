/*
 * Runs the AD analyzer workflow for one scope under SynchronizedWorkflowExecutor, which is given
 * the scope Id and a fixed key string. Each CreateWorkflow call builds a new
 * AdAnalyzerWorkflowManager from the stored settings, logger, cancellation source and error file
 * name. It then returns one of the manager's two workflows, depending on whether the collection
 * type is FullCollection.
 */
using Ellavan.ADA.Common;
using Ellavan.ADA.DirSyncMatcher;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;
using Ellavan.Common.Services.Threading;

namespace Ellavan.ADA.ActiveDirectory.Workflow
{
  public class AdAnalyzerSynchronizedExecutor : SynchronizedWorkflowExecutor
  {
    private readonly ILogger _logger;
    private readonly ActiveDirectorySettings _settings;
    private readonly AdCollectorSettings _collectorSettings;
    private readonly string _errorFileName;
    private readonly DataCollectionType _dataCollectionType;
    /// <summary>
    /// May be null, since the constructor parameter defaults to null. It is passed to the workflow
    /// manager as is.
    /// </summary>
    private readonly ICancellationTokenSource _cancellationToken;

    public AdAnalyzerSynchronizedExecutor(ActiveDirectorySettings setting, AdCollectorSettings collectorSettings, ILogger logger, DataCollectionType dataCollectionType, ICancellationTokenSource cancellationToken = null, string errorFileName = null)
      : base(setting.ScopeSettings.Id, "e7faec2e-9aa1-49d1-b5ca-914eef2e6b93")
    {
      this._settings = setting;
      this._collectorSettings = collectorSettings;
      this._logger = logger;
      this._errorFileName = errorFileName;
      this._dataCollectionType = dataCollectionType;
      this._cancellationToken = cancellationToken;
    }

    protected override IWorkflow CreateWorkflow()
    {
      AdAnalyzerWorkflowManager workflowManager = new AdAnalyzerWorkflowManager(this._settings, this._collectorSettings, this._logger, this._cancellationToken, this._errorFileName);
      if (this._dataCollectionType != DataCollectionType.FullCollection)
        return workflowManager.CreateFullCollectionWorkflow();
      return workflowManager.CreateRealTimeWorkflow();
    }
  }
}
