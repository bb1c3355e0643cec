/*
 * Adapts the shared data classification events observer for SharePoint. The constructor hands each
 * dependency to the base class unchanged, and the single override sends SIT data uploads through
 * the base class's InternalUploadSitData.
 */
namespace Ellavan.DDC.SharePointCore
{
  using CommonAPI.Interfaces;
  using DataClassification;
  using DataClassification.Core;
  using DataClassification.Interfaces;

  public class SharePointDataClassificationEventsObserver : Ellavan.DataClassification.Core.DataClassificationEventsObserver
  {
    public SharePointDataClassificationEventsObserver(DataDiscoveryConfiguration configuration,
      IStateInTimeDataMatcher stateInTimeDataMatcher, IDataClassificationStatusReader statusReader,
      IDataClassificationStatusWriter statusWriter, IWorkerController workerController,
      IMemoryManagement memoryManagement, ISitStatusReader sitStatusReader,
      IDataClassificationVersionValidator versionValidator, IDataDiscoveryDataSourceSupportedProperties supportedProperties,
      ILogWriter logWriter, IThrottlingCommonEventLogger eventLogger)
      : base(configuration, stateInTimeDataMatcher, statusReader, statusWriter, workerController, memoryManagement,
        sitStatusReader, versionValidator, supportedProperties, logWriter, eventLogger)
    {
    }

    protected override void OnUploadSitData()
    {
      // Restart is passed on as it stands; the upload work, and what Restart means to it, stay in
      // the base class.
      InternalUploadSitData(Restart);
    }
  }
}
