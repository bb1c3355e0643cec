/*
 * Holds one object's identity (type, name, GUID, path, SID) with the session and item it belongs
 * to, plus three lists for its property values, referenced-property values and meta information.
 * Callers build it with either constructor and then fill the lists in place.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;

namespace Ellavan.Common.StateInTimeUpload
{
    public class ConfRepObject : IConfRepObject
    {
        public ConfRepObject(IConfRepSession adSession, IConfRepItem item, string sObjectType, string sObjectName, string sObjectGUID, string sObjectPath, string sObjectSid)
        {
            this.Session = adSession;
            this.Item = item;
            this.ObjectType = sObjectType;
            this.ObjectName = sObjectName;
            this.ObjectGUID = sObjectGUID;
            this.ObjectPath = sObjectPath;
            this.ObjectSid = sObjectSid;
        }
        /// <summary>
        /// The parameterless form creates new ConfRepSession and ConfRepItem instances and empty
        /// strings, so none of these properties start out null; the other constructor stores
        /// whatever it is given, nulls included.
        /// </summary>
        public ConfRepObject()
        {
            this.Session = new ConfRepSession();
            this.Item = new ConfRepItem();
            this.ObjectType = String.Empty;
            this.ObjectName = String.Empty;
            this.ObjectGUID = String.Empty;
            this.ObjectPath = String.Empty;
            this.ObjectSid = String.Empty;
        }


        /// <summary>
        /// Neither constructor sets this, so it stays 0 until a caller assigns it.
        /// </summary>
        public Int64 ObjectId { get; set; }

        public IConfRepSession Session { get; set; }
        public IConfRepItem Item { get; set; }

        public string ObjectType { get; set; }

        public string ObjectName { get; set; }

        public string ObjectGUID { get; set; }

        public string ObjectPath { get; set; }

        public string ObjectSid { get; set; }

        #region IConfRepObject Members

        /// <summary>
        /// Each list is created once per instance and its setter is private, so callers add to this
        /// same list rather than replacing it; the two lists below follow the same rule.
        /// </summary>
        public IList<IConfRepPropertyValue> PropertyValues { get; private set; } = new List<IConfRepPropertyValue>();

        #endregion

        #region IConfRepObject Members
        public IList<IConfRepReferencedPropertyValue> ReferencedPropertyValues { get; private set; } = new List<IConfRepReferencedPropertyValue>();
        #endregion

        #region IConfRepObject Members
        [SuppressMessage("Microsoft.Usage", "CA2227", Justification = "Unable to change this api because it's public")]
        public IList<IConfRepPropertyValue> MetaInformation { get; private set; } = new List<IConfRepPropertyValue>();
        #endregion
    }
}
