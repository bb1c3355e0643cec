/*
 * Handles one batch of real-time AD changes for group policy. The same list goes to two inner
 * processors in order: IncludeOnlyGpChangeProcessor first, then GpAlertDumpManager. An exception
 * from one inner processor is traced and swallowed. The next processor still runs, and
 * ProcessChanges does not throw for that exception.
 */
namespace Ellavan.ADA.GroupPolicy.Workflow
{
    using System;
    using System.Collections.Generic;
    using ADA.Common.Repository;
    using Common;
    using Ellavan.Auditing.Services.EllavanLogging;
    using ADA.Common.ChangesProcessors;
    using ADA.Common.Snapshot;
    using Ellavan.ADA.Common;
    using System.Diagnostics;

    class GpRealTimeNativeChangesProcessor : INativeChangeProcessor
    {
        private readonly List<INativeChangeProcessor> _internalChangesProcessors = new List<INativeChangeProcessor>();
        public GpRealTimeNativeChangesProcessor(ActiveDirectoryCommonSettings activeDirectorySettings, string serviceAccount, Repository repository, ILogger logger, IObjectPropertiesStorage allObjectArchiveFile, DataCollectionType dataCollector)
        {
            // The order matters if the first processor changes the list, because the second one
            // receives the same list instance.
            _internalChangesProcessors.Add(new IncludeOnlyGpChangeProcessor());
            _internalChangesProcessors.Add(new GpAlertDumpManager(activeDirectorySettings, serviceAccount, repository, logger, allObjectArchiveFile, dataCollector));
        }


        public void ProcessChanges(IList<ADChangeElem> changes)
        {
            Trace.TraceInformation( Constants.BeginMessage + "GpRealTimeNativeChangesProcessor:ProcessChanges" );

            foreach (var internalChangesProcessor in _internalChangesProcessors)
            {
                var changesProcessor = internalChangesProcessor;
                try
                {
                    changesProcessor.ProcessChanges(changes);
                }
                catch (Exception changesProcessorException)
                {
                    // The trace names the failing processor's type and includes the full exception
                    // text.
                    Trace.TraceError("Changes processor {0} is finished with error.\r\n{1}", changesProcessor.GetType(), changesProcessorException);
                }
            }

            Trace.TraceInformation( Constants.EndMessage + " GpRealTimeNativeChangesProcessor:ProcessChanges" );
        }
    }
}
