/*
 * Runs native real-time Active Directory changes through a fixed chain of processors that share
 * and edit the same list. The order is alert dumping, then the Exchange property filter, the
 * initial omit filter and attribute-scope lookups. Each processor sees the list as the ones before
 * it left it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Ellavan.ADA.Common.ChangeProcessors;
using Ellavan.ADA.Common.EllavanLists;
using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.Common.Snapshot;
using Ellavan.ADA.AuditDataModel;

namespace Ellavan.ADA.Common.ChangesProcessors
{
    public class ActiveDirectoryRealTimeNativeChangesProcessor : INativeChangeProcessor
    {
        private readonly List<INativeChangeProcessor> _processors = new List<INativeChangeProcessor>();

        public ActiveDirectoryRealTimeNativeChangesProcessor(string domainName, Repository.Repository repository, IObjectPropertiesStorage storage)
        {
            // Alert dumping is added first, so it sees the batch before any filter removes
            // entries.
            _processors.Add(new AlertDumpManager(domainName, repository, storage));

            ListContainersLoader loader = new ListContainersLoader(domainName);

            _processors.Add(new ExchangeChangesFilter(domainName, loader.DirSyncExchangePropertyContainer()));
            _processors.Add(new InitialChangeProcessor(domainName));
            _processors.Add(new AttributeScopeQueryProcessor());
        }

        public void ProcessChanges(IList<ADChangeElem> changes)
        {
            Trace.TraceInformation("Starting native real-time changes processing.");

            foreach (INativeChangeProcessor processor in _processors)
            {
                // A failing processor is logged and skipped, and later processors still run on
                // whatever it had already changed.
                try
                {
                    processor.ProcessChanges(changes);
                }
                catch (Exception e)
                {
                    Trace.TraceError("Processing failed using {0}: {1}", processor.GetType(), e);
                }
            }

            Trace.TraceInformation("Real-time changes processing is completed.");
        }
    }
}
