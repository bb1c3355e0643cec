/*
 * Holds one row of ReadSiteCollections: the object path, the monitoring plan id, and the item id.
 */
using System;

namespace Ellavan.DDC.SharePointCoreCommon
{
    public class SharePointSiteCollectionObject
    {
        private string _objectPath;
        private Guid _monitoringPlanId;
        private int _itemId;

        public string ObjectPath
        {
            get { return _objectPath; }
            set { _objectPath = value; }
        }

        public Guid MonitoringPlanId
        {
            get { return _monitoringPlanId; }
            set { _monitoringPlanId = value; }
        }

        /// <summary>
        /// Filled from the ObjectID column, which must hold an int.
        /// </summary>
        public int ItemId
        {
            get { return _itemId; }
            set { _itemId = value; }
        }
    }
}
