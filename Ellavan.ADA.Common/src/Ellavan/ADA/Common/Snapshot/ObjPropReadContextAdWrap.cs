/*
 * Adapts any IObjectPropertiesReadContext to ReadContextAdWrapBase by forwarding the id and
 * property reads. The object type is derived from the ObjectClass attribute instead of being
 * stored.
 */
using System;
namespace Ellavan.ADA.Common.Snapshot
{
    public class ObjPropReadContextAdWrap : ReadContextAdWrapBase
    {
        private readonly IObjectPropertiesReadContext _internalReadContext;

        public ObjPropReadContextAdWrap(IObjectPropertiesReadContext internalReadContext)
        {
            _internalReadContext = internalReadContext;
        }

        public override Guid ObjectId
        {
            get
            {
                return _internalReadContext.ObjectId;
            }
        }
        protected override string TryGetTypeInternal()
        {
            string value;
            if (_internalReadContext.TryGetPropertyValue(ADAttributes.ObjectClass, out value))
            {
                // TypeManager maps the raw ObjectClass value to the type string this wrapper
                // reports.
                var objectType = TypeManager.GetObjectType(value);
                return objectType;
            }
            // An object without an ObjectClass property reports an empty type, not null.
            return string.Empty;

        }
        protected override bool TryGetPropertyValueInternal(string propertyName, out string propertyValue)
        {
            return _internalReadContext.TryGetPropertyValue(propertyName, out propertyValue);
        }
    }
}
