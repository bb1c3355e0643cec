/*
 * Carries a risk name, a site collection ID and the IDs found for that risk. DrillDownProvider
 * fills it with a deferred concatenation of subtree ID arrays.
 */
using System.Collections.Generic;

namespace Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks.DrillDown
{
    public class DrillDownSet
    {
        private readonly string _riskName;
        private readonly int _siteCollectionId;
        /// <summary>
        /// Kept as given, so enumerating IdSet re-runs any deferred query behind it.
        /// </summary>
        private readonly IEnumerable<int> _idSet;

        public DrillDownSet(string riskName, int siteCollectionId, IEnumerable<int> idSet)
        {
            _riskName = riskName;
            _siteCollectionId = siteCollectionId;
            _idSet = idSet;
        }

        public string RiskName => _riskName;
        public int SiteCollectionId => _siteCollectionId;
        public IEnumerable<int> IdSet => _idSet;
    }
}
