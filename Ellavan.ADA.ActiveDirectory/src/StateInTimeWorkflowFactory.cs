/*
 * Runs incremental state-in-time processing of Active Directory native change dumps as a single
 * workflow action. The action does anything only once the collector settings hold a snapshot time.
 * It then reads dumps from a start point based on a stored timestamp and feeds them to an
 * incremental handler, with the snapshot time as the upper bound. The advanced timestamp is kept
 * in an XML settings file. A success status is reported only when a status name was given and
 * processing did not throw.
 */
using System;
using System.Linq;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Configurations.Schema;
using Ellavan.Auditing.Services;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Common.ActiveDirectory;
using Ellavan.Common.Services.Threading;
using Ellavan.ADA.Common.Settings;
using Ellavan.ADA.Workflow.Common;
using Ellavan.ADA.ActiveDirectory;
using Ellavan.ADA.ActiveDirectory.Workflow;
// Ellavan.Common.ActiveDirectory (034) has a static class of the same name.
using ActiveDirectorySettings = Ellavan.ADA.ActiveDirectory.ActiveDirectorySettings;

internal sealed class StateInTimeWorkflowFactory
{
    private CommonContainerConfiguration cfg;
    private ActiveDirectorySettings settings;
    private Repository repository;
    private ILogger messagesLogger;
    private ICancellationToken cancellationToken;
    private string postProcessingStatus;

    public StateInTimeWorkflowFactory(CommonContainerConfiguration cfg, ActiveDirectorySettings settings, Repository repository, ILogger messagesLogger, ICancellationToken token = null, string postProcessingStatus = null)
    {
        this.cfg = cfg;
        this.settings = settings;
        this.repository = repository;
        this.messagesLogger = messagesLogger;
        this.cancellationToken = token;
        this.postProcessingStatus = postProcessingStatus;
    }

    /// <summary>
    /// Same workflow type as CreateWorkflow, but with no work items added.
    /// </summary>
    public IWorkflow CreateEmptyWorkflow()
    {
        return new Ellavan.Auditing.Workflow.Workflow(true);
    }

    public IWorkflow CreateWorkflow()
    {
        var workflow = new Ellavan.Auditing.Workflow.Workflow(true);

        workflow.AddWorkItem(new ActionWorkItem(RunAdsitIncrementalProcessing));

        return workflow;
    }

    private void RunAdsitIncrementalProcessing()
    {
        var collectorSettings = new CollectorSettingsManager(repository.RealTimeDirectory).LoadCollectorSettings();

        // MinValue means no snapshot time is stored, and in that case no settings are loaded or
        // saved and no status is reported.
        if (collectorSettings.TimeOfSnapshot == DateTime.MinValue)
        {
            return;
        }

        var dataCollectionSettings = LoadSettings();

        try
        {
            DataCollectAndProcess(dataCollectionSettings, collectorSettings.TimeOfSnapshot);
        }
        finally
        {
            // Saved in finally so any timestamp advance made before a failure persists.
            SaveSettings(dataCollectionSettings);
        }

        // Reached only when processing did not throw, so a failure is not reported as success.
        if (postProcessingStatus != null)
        {
            StatusActionFactory.CreateSuccessStatusAction(postProcessingStatus).Invoke();
        }
    }

    private void DataCollectAndProcess(StateInTimeDataCollectionSettings dataCollectionSettings, DateTime upperTimeBound)
    {
        // Reading starts from the later of the snapshot time and the stored timestamp. For
        // example, a snapshot at 10:00 with a stored 09:00 starts at 10:00, while a stored 11:00
        // starts at 11:00.
        var timestampStep = upperTimeBound > dataCollectionSettings.Timestamp ? upperTimeBound : dataCollectionSettings.Timestamp;
        Ellavan.Auditing.Services.DumpsReader<ADChangeElem> dumpsReader = NativeDumpsReaderWriterFactory.CreateDumpsReader(repository.NativeChangesDirectory, timestampStep);
        ActiveDirectorySchema schema = DirectorySchema.WrapSchema(Singleton<DomainConfiguration>.Instance.GetForestNoCache(settings.ScopeSettings).Schema, SchemaFileLoader.GetSchemaCacheDirectory(settings.ScopeSettings.Name));
        // The cancellation token may be null, since the constructor defaults it that way, and it
        // is passed to the handler as is.
        var adsitHandler = new ADSitIncrementalHandler(settings.AuditSystemCommonSettings.ContainerName, settings.TaskInfo.ActiveDirectoryConfiguration, repository, schema, upperTimeBound, cancellationToken);

        adsitHandler.Process(dumpsReader.ReadItems().Cast<IChange>());

        // When the reader ends on a dump whose file time is later than the start point, that time
        // becomes the stored timestamp for the next run. Otherwise the stored value is left as it
        // was, so it never moves backward.
        if (dumpsReader.CurrentDump != null)
        {
            if (dumpsReader.CurrentDump.FileTime > timestampStep)
            {
                dataCollectionSettings.Timestamp = dumpsReader.CurrentDump.FileTime;
            }
        }
    }

    private StateInTimeDataCollectionSettings LoadSettings()
    {
        StateInTimeDataCollectionSettings dataCollectionSettings;
        var fileStorage = new SettingsFileStorage<StateInTimeDataCollectionSettings>();

        // This file name must match the one in SaveSettings, or a saved timestamp would not be
        // read back on the next run.
        var path = System.IO.Path.Combine(repository.SettingsDirectory, "ADAStateInTimeDataCollectionSettings.xml");

        // A failed load falls back to a new default settings object instead of stopping the run.
        if (!fileStorage.TryLoad(path, out dataCollectionSettings))
        {
            dataCollectionSettings = new StateInTimeDataCollectionSettings();
        }

        return dataCollectionSettings;
    }

    private void SaveSettings(StateInTimeDataCollectionSettings settings)
    {
        var fileStorage = new SettingsFileStorage<StateInTimeDataCollectionSettings>();

        var path = System.IO.Path.Combine(repository.SettingsDirectory, "ADAStateInTimeDataCollectionSettings.xml");

        fileStorage.Save(path, settings);
    }
}
