using System;
using Ellavan.CommonAPI.Common;
using Ellavan.CommonAPI.Interfaces;
using Ellavan.DataClassification.Common;
using Ellavan.DataClassification.Interfaces;
using ScanStatus = Ellavan.DataClassification.DataClassificationStatus;

namespace Ellavan.DataClassification.Core
{
    /// <summary>
    /// Runs the data source's matching on a background worker: on every DataSourceQueueInterval it
    /// reads the last scan status, decides whether a full or an incremental upload is due, runs it
    /// through the state-in-time matcher and records the new scan status. Settings observers call
    /// in to restart it, to upload state-in-time data and to take new monitoring plans.
    /// </summary>
    public abstract class DataClassificationEventsObserver : IDataClassificationEventsObserver
    {
        private readonly object _sync = new object();
        private readonly DataDiscoveryConfiguration _configuration;
        private readonly IStateInTimeDataMatcher _stateInTimeDataMatcher;
        private readonly IDataClassificationStatusReader _statusReader;
        private readonly IDataClassificationStatusWriter _statusWriter;
        private readonly IWorkerController _workerController;
        private readonly IMemoryManagement _memoryManagement;
        private readonly ISitStatusReader _sitStatusReader;
        private readonly IDataClassificationVersionValidator _versionValidator;
        private readonly IDataDiscoveryDataSourceSupportedProperties _supportedProperties;
        private readonly ILogWriter _logWriter;
        private readonly IThrottlingCommonEventLogger _eventLogger;
        private BackgroundWorker _worker;

        protected DataClassificationEventsObserver(DataDiscoveryConfiguration configuration,
            IStateInTimeDataMatcher stateInTimeDataMatcher,
            IDataClassificationStatusReader statusReader,
            IDataClassificationStatusWriter statusWriter,
            IWorkerController workerController,
            IMemoryManagement memoryManagement,
            ISitStatusReader sitStatusReader,
            IDataClassificationVersionValidator versionValidator,
            IDataDiscoveryDataSourceSupportedProperties supportedProperties,
            ILogWriter logWriter,
            IThrottlingCommonEventLogger eventLogger)
        {
            _configuration = configuration;
            _stateInTimeDataMatcher = stateInTimeDataMatcher;
            _statusReader = statusReader;
            _statusWriter = statusWriter;
            _workerController = workerController;
            _memoryManagement = memoryManagement;
            _sitStatusReader = sitStatusReader;
            _versionValidator = versionValidator;
            _supportedProperties = supportedProperties;
            _logWriter = logWriter;
            _eventLogger = eventLogger;
        }

        protected IStateInTimeDataMatcher StateInTimeDataMatcher => _stateInTimeDataMatcher;

        protected ILogWriter LogWriter => _logWriter;

        /// <summary>
        /// True while the matcher is busy with an upload or a plan update; the worker skips its turn
        /// meanwhile.
        /// </summary>
        protected bool HasUploadData { get; set; }

        public void Start()
        {
            lock (_sync)
            {
                _worker?.Dispose();
                _worker = new BackgroundWorker(DataSourceQueueToken,
                    _configuration.CoreConfiguration.MatchingSettings.DataSourceQueueInterval, _workerController);
                _worker.Start();
            }
        }

        /// <summary>
        /// Ends the worker after its current turn; immediately also cancels a running upload.
        /// </summary>
        public void Stop(bool immediately)
        {
            if (immediately)
            {
                StateInTimeDataMatcher.Cancel();
            }
            lock (_sync)
            {
                _worker?.Dispose();
                _worker = null;
            }
        }

        public void Restart()
        {
            LogWriter.TraceInformation("Restarting data classification matching");
            Stop(true);
            Start();
        }

        public void UploadSitData()
        {
            OnUploadSitData();
        }

        public void UpdateMonitoringPlans()
        {
            OnUpdateMonitoringPlans();
        }

        public void Dispose()
        {
            Stop(true);
            StateInTimeDataMatcher.Dispose();
        }

        protected virtual void OnUploadSitData()
        {
            InternalUploadSitData(null);
        }

        /// <summary>
        /// Uploads the state-in-time data when the data source supports it and new SIT sessions
        /// finished since the cached status; afterUpload runs once the data is in.
        /// </summary>
        protected void InternalUploadSitData(Action afterUpload)
        {
            if (!_supportedProperties.HasSitUpload)
            {
                return;
            }
            if (!_sitStatusReader.TryReadSitStatus() || !_sitStatusReader.HasNewSitData())
            {
                LogWriter.TraceInformation("No new state-in-time data to upload");
                return;
            }
            using (new AcquiredFuncInvocation(() => HasUploadData = true, () => HasUploadData = false))
            {
                StateInTimeDataMatcher.UploadSitData();
            }
            _sitStatusReader.UpdateCache();
            afterUpload?.Invoke();
        }

        /// <summary>
        /// Changed plans or items start the matching over; a change of plan names only is written
        /// through the matcher.
        /// </summary>
        protected virtual void OnUpdateMonitoringPlans()
        {
            var planChangedStatus = HasNewMonitoringPlans();
            if (planChangedStatus == DataDiscoveryUploadMode.ForceCompleteUpdate)
            {
                Restart();
            }
            else if (planChangedStatus == DataDiscoveryUploadMode.MonitoringPlanUpdate)
            {
                using (new AcquiredFuncInvocation(() => HasUploadData = true, () => HasUploadData = false))
                {
                    StateInTimeDataMatcher.UpdateMonitoringPlans();
                }
            }
        }

        protected DataDiscoveryUploadMode HasNewMonitoringPlans()
        {
            return StateInTimeDataMatcher.HasNewMonitoringPlans();
        }

        /// <summary>
        /// A full upload when none was recorded, when sources were deleted or when the last one is
        /// older than ForceUploadDataInterval; else an incremental one when the data source supports
        /// it and objects were classified or deleted since the last scan.
        /// </summary>
        protected virtual bool OnShouldUploadData(LastScanStatus lastScanStatus, out DataDiscoveryUploadMode dataDiscoveryUpload)
        {
            dataDiscoveryUpload = DataDiscoveryUploadMode.ForceCompleteUpdate;
            if (!LastScanStatus.HasStatus(lastScanStatus) || !LastScanStatus.HasEndDateTimeOfUploadData(lastScanStatus))
            {
                return true;
            }
            if (DateTime.Now - lastScanStatus.EndDateTimeOfUploadData >= _configuration.CoreConfiguration.MatchingSettings.ForceUploadDataInterval)
            {
                return true;
            }
            if (StateInTimeDataMatcher.HasDeletedSources())
            {
                return true;
            }
            dataDiscoveryUpload = DataDiscoveryUploadMode.IncrementalUpdate;
            if (_supportedProperties.HasIncrementalUpdate
                && (StateInTimeDataMatcher.HasNewClassifiedDataObjects(lastScanStatus) || StateInTimeDataMatcher.HasDeletedDataObjects()))
            {
                return true;
            }
            dataDiscoveryUpload = DataDiscoveryUploadMode.NoNeedUpdate;
            return false;
        }

        private void DataSourceQueueToken()
        {
            if (HasUploadData)
            {
                return;
            }
            try
            {
                _memoryManagement.Reclaim();
                if (!_versionValidator.ValidateIsServiceEnable())
                {
                    LogWriter.TraceInformation("Data classification is not enabled");
                    return;
                }
                var folder = ProductDataPathAccessor.ProductProgramDataPath;
                var status = _statusReader.Read(folder) ?? new ScanStatus();
                if (!OnShouldUploadData(status.LastScanStatus, out var dataDiscoveryUpload))
                {
                    return;
                }
                using (new AcquiredFuncInvocation(() => HasUploadData = true, () => HasUploadData = false))
                {
                    if (dataDiscoveryUpload == DataDiscoveryUploadMode.IncrementalUpdate)
                    {
                        StateInTimeDataMatcher.IncrementalUpload(status.LastScanStatus);
                    }
                    else
                    {
                        StateInTimeDataMatcher.Upload();
                    }
                }
                if (StateInTimeDataMatcher.Status.IsDataMatched())
                {
                    _statusWriter.Write(folder, NewStatus(status.LastScanStatus));
                }
            }
            catch (Exception e)
            {
                LogWriter.TraceError(e.ToString());
                _eventLogger.LogThrottlingError(e.Message);
            }
        }

        /// <summary>
        /// The greatest classified file of this upload becomes the scan mark; without one the
        /// previous mark stays, and with neither the next turn uploads in full again.
        /// </summary>
        private ScanStatus NewStatus(LastScanStatus previous)
        {
            var greatest = StateInTimeDataMatcher.Status.GreatestClassifiedDataObject;
            var status = new ScanStatus();
            if (greatest.ClassifyDateTime != DateTime.MinValue)
            {
                status.LastScanStatus.DataObjectId = greatest.PageId;
                status.LastScanStatus.ClassifyDateTime = greatest.ClassifyDateTime;
            }
            else if (LastScanStatus.HasStatus(previous))
            {
                status.LastScanStatus.DataObjectId = previous.DataObjectId;
                status.LastScanStatus.ClassifyDateTime = previous.ClassifyDateTime;
            }
            status.LastScanStatus.EndDateTimeOfUploadData = DateTime.Now;
            return status;
        }
    }
}
