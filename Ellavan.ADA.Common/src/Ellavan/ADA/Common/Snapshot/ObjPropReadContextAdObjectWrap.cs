/*
 * Adapts an ADObject to ReadContextAdWrapBase. It takes the object id from m_guid, the type from
 * m_strObjectType, and property values from the m_arrProps table.
 */
using System;

namespace Ellavan.ADA.Common.Snapshot
{
    public class ObjPropReadContextAdObjectWrap:ReadContextAdWrapBase
    {
        private readonly ADObject _adObject;
        private readonly Guid _objectId;

        public ObjPropReadContextAdObjectWrap(ADObject adObject)
        {
            _adObject = adObject;
            // The Guid is parsed once in the constructor. A malformed m_guid therefore fails at
            // construction.
            _objectId = new Guid(adObject.m_guid);
        }

        public override Guid ObjectId
        {
            get { return _objectId; }
        }
        protected override string TryGetTypeInternal()
        {
            return this._adObject.m_strObjectType;
        }
        protected override bool TryGetPropertyValueInternal(string propertyName, out string propertyValue)
        {
            if (_adObject.m_arrProps.ContainsKey(propertyName))
            {
                // Each entry in the table is cast to ADProp, and its m_value is returned.
                propertyValue = ((ADProp) _adObject.m_arrProps[propertyName]).m_value;
                return true;
            }
            // A missing property yields null and false.
            propertyValue = null;
            return false;
        }
    }
}
