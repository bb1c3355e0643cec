/*
 * Builds the processor chain that runs over event-based Exchange server changes. An account
 * processor goes first only when a registry setting asks for it, followed by a fixed sequence of
 * view, initiator, path, rename, property-name, change, who and system-initiator steps. All of
 * them are wrapped in one composite, and they are handed to it in the order they are added here.
 */
using System.Collections.Generic;

using Ellavan.ADA.Common;
using Ellavan.ADA.Common.ChangeProcessors;
using Ellavan.ADA.Common.Registry;

namespace Ellavan.ADA.Exchange.ChangeProcessors
{
    public static class ChangesProcessorFactory
    {
        public static IChangesProcessor CreateExchangeServersChangesProcessor(string domainName)
        {
            var processors = new List<IChangesProcessor>();

            // The account processor is included only when the registry value is exactly 1. Any
            // other value leaves it out, and the attribute view becomes the first entry.
            if (Singleton<RegistryKeysManager>.Instance.ADChangeReporterKeys.OmitExchange2010ComputerAccountsECR == 1)
            {
                processors.Add(new ExchangeAccountProcessor(domainName));
            }

            processors.Add(new ActiveDirectoryAttributeView());
            processors.Add(new AuditCoreActiveDirectoryChangeView());
            processors.Add(new InitiatorInfoProcessor());
            processors.Add(new ObjectPathProcessor());
            processors.Add(new RenamedObjectsProcessor());
            processors.Add(new Ellavan.ADA.Common.ChangeProcessors.PropertyNamesProcessor(domainName, true));
            processors.Add(new ChangeProcessor(domainName));
            processors.Add(new WhoUpdator());
            processors.Add(new ExchangeSystemInitiatorFilter());

            return new CompositeChangeProcessor(processors);
        }
    }
}
