/*
 * Chooses the executor that runs Active Directory data collection for one scope item, based on the
 * collection type given at construction. Real-time and Auto collection both get a
 * DirSyncCompositeWorkflow, while full collection gets an AdCollectionWorkflowExecutor. Both
 * receive collector settings read from the short-term archive for this scope.
 */
using Ellavan.ADA.AuditDataModel.Event.Object;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.DBReporting;
using Ellavan.ADA.Common.Resources;
using Ellavan.ADA.DirSyncMatcher;
using Ellavan.ADA.Workflow;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Common.Services;
using Ellavan.Common.Services.Threading;
using System;

namespace Ellavan.ADA.ActiveDirectory.Workflow
{
  public class AdAnalyzerScopeItemExecutionManager : AdCommonScopeItemExecutionManager
  {
    private readonly DataCollectionType dataCollectionType;

    /// <summary>
    /// Only full collection passes a service records logger factory to the base class; every other
    /// type passes null.
    /// </summary>
    public AdAnalyzerScopeItemExecutionManager(Guid containerId, Guid scopeId, string errorFileName,
      DataCollectionType dataCollectionType)
      : base(containerId, scopeId, errorFileName, 
          dataCollectionType == DataCollectionType.FullCollection 
            ? new ServiceRecordsLoggerFactory(UntranslatableRes.ServiceRecordsFileAdAnalyzer) 
            : (IServiceRecordsLoggerFactory)null)
    {
      this.dataCollectionType = dataCollectionType;
    }

    protected override SynchronizedExecutor CreateExecutor()
    {
      SynchronizedExecutor executor = null;      
      // Collector settings are read anew each time an executor is created, from the short-term
      // archive path and the scope name.
      AdCollectorSettingsManager collectorSettingsManager = new AdCollectorSettingsManager(this.Configuration.CommonSettings.AuditArchive.ShortTermArchivePath, this.Configuration.ScopeSettings.Name);
      AdCollectorSettings settings = collectorSettingsManager.GetSettings();
      // A collection type outside the three cases leaves executor null, and null is returned.
      switch (this.dataCollectionType)
      {
        case DataCollectionType.RealTime:                    
          executor = this.CreateSyncExecutor(settings);
          break;
        case DataCollectionType.Auto:
          executor = this.CreateSyncExecutor(settings);
          break;
        case DataCollectionType.FullCollection:
          executor = (SynchronizedExecutor) new AdCollectionWorkflowExecutor(this.Configuration, settings, this.EventLogger, this.errorFileName, this.dataCollectionType);
          break;
      }
      return executor;
    }

    private SynchronizedExecutor CreateSyncExecutor(AdCollectorSettings settings)
    {
      // The logger comes from a full-collection scope item logger factory, even on the real-time
      // and Auto paths that use this method.
      FullCollectionScopeItemLoggerFactory loggerFactory = new FullCollectionScopeItemLoggerFactory((ILogger) this.EventLogger, (ActiveDirectoryCommonSettings) this.Configuration);
      return (SynchronizedExecutor) new DirSyncCompositeWorkflow(this.Configuration, settings, loggerFactory.GetLoger(), this.errorFileName, this.dataCollectionType);
    }
  }
}
