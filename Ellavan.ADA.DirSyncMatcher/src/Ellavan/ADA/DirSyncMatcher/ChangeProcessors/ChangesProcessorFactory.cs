/*
 * Builds one composite processor for AD changes in a domain from a fixed, ordered list of
 * individual processors. Two registry values from the RegistryKeysManager singleton shape the
 * list: one adds an Exchange account processor, and the other sets a flag on the property names
 * processor.
 */
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.ChangeProcessors;
using Ellavan.ADA.Common.Logging;
using Ellavan.ADA.Common.Registry;
using System.Collections.Generic;

namespace Ellavan.ADA.DirSyncMatcher.ChangeProcessors
{
    static public class ChangesProcessorFactory
    {
        static public IChangesProcessor CreateActiveDirectoryChangesProcessor(string domainName)
        {
			var processors = new List<IChangesProcessor>();
            processors.Add(new OmitUserProcessor(domainName));
            // The Exchange account processor is added only when the registry value is exactly 1,
            // and any other value leaves it out.
            if (Singleton<RegistryKeysManager>.Instance.ADChangeReporterKeys.OmitExchange2010ComputerAccountsADCR == 1)
            {
                processors.Add(new ExchangeAccountProcessor(domainName));
            }
            processors.Add(new DuplicateChangesFilter());
            processors.Add(new ActiveDirectoryAttributeView());
            processors.Add(new AuditCoreActiveDirectoryChangeView());
            processors.Add(new InitiatorInfoProcessor());
            processors.Add(new ObjectPathProcessor());
            processors.Add(new RenamedObjectsProcessor());
            // The flag passed in is the negation of LargeDataOptimizationEnabled, so turning that
            // optimization on passes false here.
            processors.Add(new Ellavan.ADA.Common.ChangeProcessors.PropertyNamesProcessor(domainName, !Singleton<RegistryKeysManager>.Instance.ADChangeReporterKeys.LargeDataOptimizationEnabled));
            processors.Add(new ExchangeChangesFilter(domainName));
            processors.Add(new WhoUpdator());
            processors.Add(new ExchangeSystemInitiatorFilter());
			processors.Add(new OmitSystemProcessor(domainName));

            // Every call returns a new composite with new processor instances, so no processor
            // state is shared between domains or calls.
            return new CompositeChangeProcessor(processors);
        }
    }
}
