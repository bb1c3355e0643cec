/*
 * Abstract base that matches a DataClassificationObject to monitoring plan items by passing each
 * item and the object's PageUrl to an injected IMonitoringPlanItemEqualityComparer.
 * HasSupportedSource asks whether any item matches, MonitoringPlanItem returns the first match,
 * and ItemExists tests that result for null. Derived classes can override the per-item check and
 * the lookup separately.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.DataClassification.Core
{
    public abstract class MonitoringPlanItemsMappingEqualityComparer : IMonitoringPlanItemsMappingEqualityComparer
    {
        #region Construction

        protected MonitoringPlanItemsMappingEqualityComparer(IMonitoringPlanItemEqualityComparer equalityComparer)
        {
            SetEqualityComparer(equalityComparer);
        }

        #endregion

        #region Properties

        private IMonitoringPlanItemEqualityComparer _equalityComparer;

        private IMonitoringPlanItemEqualityComparer EqualityComparer
        {
            get { return _equalityComparer; }
        }

        private void SetEqualityComparer(IMonitoringPlanItemEqualityComparer x)
        {
            _equalityComparer = x;
        }

        #endregion

        #region Methods 

        public bool HasSupportedSource(DataClassificationObject dcDataSource, IEnumerable<MonitoringPlanItem> items)
        {
            return items.Any(x => InternalHasSupportedSource(dcDataSource, x));
        }

        /// <summary>
        /// ItemExists goes through MonitoringPlanItem, so an override of InternalMonitoringPlanItem
        /// changes its answer too.
        /// </summary>
        public bool ItemExists(DataClassificationObject dcObject, IEnumerable<MonitoringPlanItem> items)
        {
            return MonitoringPlanItem(dcObject, items) != null;
        }

        public MonitoringPlanItem MonitoringPlanItem(DataClassificationObject dcObject, IEnumerable<MonitoringPlanItem> items)
        {
            return InternalMonitoringPlanItem(dcObject, items);
        }

        protected virtual MonitoringPlanItem InternalMonitoringPlanItem(DataClassificationObject dcObject, IEnumerable<MonitoringPlanItem> items)
        {
            // Items are tried in sequence order and the first match wins; an empty sequence gives
            // the default value, which ItemExists reads as not found.
            return items.FirstOrDefault(x => IsSourceMatch(x, dcObject));
        }

        protected virtual bool InternalHasSupportedSource(DataClassificationObject dcDataSource, MonitoringPlanItem item)
        {
            // This overridable test and the private IsSourceMatch run the same comparison, so
            // overriding one leaves the other as it is.
            return EqualityComparer.Equals(item, dcDataSource.PageUrl);
        }

        private bool IsSourceMatch(MonitoringPlanItem x, DataClassificationObject y)
        {
            return EqualityComparer.Equals(x, y.PageUrl);
        } 
        #endregion
    }   
}
