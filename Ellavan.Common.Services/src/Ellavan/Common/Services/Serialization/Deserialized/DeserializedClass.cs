/*
 * A deserialized object holds its child instances in an ordered collection that can be filled
 * through Members. Accept passes it to the DeserializedClass overload of
 * RuntimeEnvironment.Evaluate.
 */
using System.Collections.ObjectModel;

namespace Ellavan.Common.Services.Serialization.Deserialized
{
    public class DeserializedClass : DeserializedInstance
    {
        readonly Collection<DeserializedInstance> m_members = new Collection<DeserializedInstance>();

        public DeserializedClass()
        {
        }

        public Collection<DeserializedInstance> Members
        {
            get { return this.m_members; }
        }

        internal override void Accept(RuntimeEnvironment env)
        {
            env.Evaluate(this);
        }
    }
}
