/*
 * Mutable value that pairs an object-type GUID with its level (object, property set or property).
 */
using System;

namespace Ellavan.Common.EffectiveAccess
{
    public struct ObjectType
    {
        private Guid objectId;
        private ObjectTypeLevel level;

        public Guid ObjectId
        {
            get { return objectId; }
            set { objectId = value; }
        }

        public ObjectTypeLevel Level
        {
            get { return level; }
            set { level = value; }
        }
    }
}
