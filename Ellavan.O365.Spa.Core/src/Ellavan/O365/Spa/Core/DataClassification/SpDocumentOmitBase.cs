/*
 * Base for omit holders that keeps one omit list per host item key and leaves the URL test to
 * subclasses. Updates and removals take the lock created here, and subclasses can pass it on so
 * that reads of the map use the same lock.
 */
using System.Collections.Generic;
using Ellavan.O365.Spa.DcLib.Core;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Configurations;

namespace Ellavan.O365.Spa.Core.DataClassification
{
    public abstract class SpDocumentOmitBase<TOmitList> : ISpDocumentOmit,  IOmitHolder<TOmitList>
    {
        protected readonly Dictionary<HostItemKey, TOmitList> itemToUrlOmitsMap;
		protected readonly ILockPolicy lockPolicy;

        public abstract bool IsOmitted(string documentUrl);

        public SpDocumentOmitBase()
        {
            this.itemToUrlOmitsMap = new Dictionary<HostItemKey, TOmitList>();
			this.lockPolicy = new MonitorResourceLock();
        }

        public virtual void UpdateOmits(TOmitList omits, HostItemKey itemKey)
        {
            using (var mon = new AutoLock(lockPolicy))
            {
                // Overwrites an existing entry or adds a new one, so each key holds only the most
                // recently supplied list.
                if (itemToUrlOmitsMap.ContainsKey(itemKey))
                {
                    itemToUrlOmitsMap[itemKey] = omits;
                    return;
                }

                itemToUrlOmitsMap.Add(itemKey, omits);
            }
        }

        public virtual void RemoveOmits(HostItemKey itemKey)
        {
            using (var mon = new AutoLock(lockPolicy))
            {
                // Removing a key that is not present leaves the map unchanged.
                itemToUrlOmitsMap.Remove(itemKey);
            }
        }
    }
}
