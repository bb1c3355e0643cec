/*
 * Joins two omit containers. Normally an item is contained when either one holds it, and
 * container2 is not asked once container1 matches. With inverse set, container2 acts as an
 * exception list: an item in both gives false, an item only in container1 gives true, and an item
 * only in container2 gives false.
 */
using System;
using System.Linq;
using Ellavan.ADA.AuditDataModel;

namespace Ellavan.ADA.Common.EllavanLists
{
    public class CompositeOmitContainer : IOmitContainer
    {
        private IOmitContainer container1;
        private IOmitContainer container2;
        private bool inverse;

        public CompositeOmitContainer(IOmitContainer container1, IOmitContainer container2, bool inverse = false)
        {
            this.container1 = container1;
            this.container2 = container2;
            this.inverse = inverse;
        }

        public bool Contains(string data)
        {
            if (!inverse)
                return container1.Contains(data) || container2.Contains(data);
            else
            {
                // Checking container2 first means container1 is never consulted for an item that
                // container2 excludes.
                if (container2.Contains(data))
                    return false;
                else
                    return container1.Contains(data);
            }
        }

        public bool Contains(string objectType, string objectProperty)
        {
            if (!inverse)
                return container1.Contains(objectType, objectProperty) || container2.Contains(objectType, objectProperty);
            else
            {
                if (container2.Contains(objectType, objectProperty))
                    return false;
                else
                    return container1.Contains(objectType, objectProperty);
            }
        }
    }
}
