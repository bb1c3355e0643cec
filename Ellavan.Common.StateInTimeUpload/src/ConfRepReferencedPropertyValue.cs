/*
 * Records, for one property of one object, which SecurityPrincipal entries were added and which
 * were removed, along with the session, item, object type and property descriptor.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using Ellavan.ADA.ActiveDirectory.Services;

namespace Ellavan.Common.StateInTimeUpload
{
    public class ConfRepReferencedPropertyValue : IConfRepReferencedPropertyValue
    {
        public ConfRepReferencedPropertyValue(IConfRepSession adSession, IConfRepItem item, IConfRepObjectType adObjectType, IConfRepObjectProperty adObjectProperty, string sObjectGUID)
        {
            this.Session = adSession;
            this.Item = item;
            this.ObjectType = adObjectType;
            this.ObjectProperty = adObjectProperty;
            this.ObjectGUID = sObjectGUID;
        }


        public IConfRepSession Session { get; set; }

        public IConfRepItem Item { get; set; }

        public IConfRepObjectType ObjectType { get; set; }
        #region IReferencedPropertyValue Members

        public string ObjectGUID { get; set; }

        /// <summary>
        /// Both principal lists are created per instance with private setters, so callers fill them
        /// in place; unlike ConfRepPropertyValue, no before and after strings are kept.
        /// </summary>
        public IList<SecurityPrincipal> AddedPrincipals { get; private set; } = new List<SecurityPrincipal>();

        public IList<SecurityPrincipal> RemovedPrincipals { get; private set; } = new List<SecurityPrincipal>();

        #endregion

        #region IConfRepPropertyInfo Members

        public IConfRepObjectProperty ObjectProperty { get; set; }

        #endregion
    }
}
