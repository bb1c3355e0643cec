/*
 * Joins several Change providers into one, so the workflow sees their combined changes as a single
 * stream.
 */
using System.Collections.Generic;
using System.Linq;
using Ellavan.Auditing.Workflow;
using Ellavan.O365.ExchangeAuditDataModel;

namespace Ellavan.O365.ExchangeOnline
{
    
    public class ComplexAuditDataProvider:IAuditDataProvider<Change>
    {
        private readonly ICollection<IAuditDataProvider<Change>>providers;
      
        public ComplexAuditDataProvider(ICollection<IAuditDataProvider<Change>> providers)
        {
            this.providers = providers;

        }        
        /// <summary>
        /// SelectMany is lazy: no provider is queried until the result is enumerated, providers are
        /// read in collection order, and each new enumeration queries them all again.
        /// </summary>
        public IEnumerable<Change> CollectAuditData()
        {
            return providers.SelectMany(provider => provider.CollectAuditData());
        }
    }
}
