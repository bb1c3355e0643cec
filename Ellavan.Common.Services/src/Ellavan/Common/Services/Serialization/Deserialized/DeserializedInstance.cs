/*
 * Base of the deserialized object tree. Each node carries its own TypeInfo and a new random Guid,
 * and subclasses implement Accept to dispatch themselves to RuntimeEnvironment.
 */
using System;
using System;
using System.Reflection;

namespace Ellavan.Common.Services.Serialization.Deserialized
{
    public abstract class DeserializedInstance
    {
        readonly TypeInfo m_type = new TypeInfo();
        internal abstract void Accept(RuntimeEnvironment env);
        readonly Guid m_id = Guid.NewGuid();

        protected DeserializedInstance()
        {
        }

        public TypeInfo Type
        {
            get { return this.m_type; }
        }

        public Guid Guid
        {
            get { return this.m_id; }
        }
    }
}
