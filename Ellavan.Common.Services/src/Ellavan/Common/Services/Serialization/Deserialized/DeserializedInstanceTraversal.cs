using System.Collections.Generic;

namespace Ellavan.Common.Services.Serialization.Deserialized
{
    /// <summary>
    /// Walks a deserialized tree depth first, a node before its members, and hands each node to
    /// every environment in order. A node shared by several members is visited each time; a node
    /// that is its own ancestor (a reference cycle) is not entered again.
    /// </summary>
    public class DeserializedInstanceTraversal
    {
        public void Traverse(DeserializedInstance root, RuntimeEnvironment environment)
        {
            this.Traverse(root, new[] { environment });
        }

        public void Traverse(DeserializedInstance root, IEnumerable<RuntimeEnvironment> environments)
        {
            this.Visit(root, new List<RuntimeEnvironment>(environments), new HashSet<DeserializedInstance>());
        }

        private void Visit(DeserializedInstance instance, IList<RuntimeEnvironment> environments, HashSet<DeserializedInstance> path)
        {
            if (instance == null || !path.Add(instance))
                return;

            foreach (RuntimeEnvironment environment in environments)
                instance.Accept(environment);

            DeserializedClass deserializedClass = instance as DeserializedClass;
            if (deserializedClass != null)
            {
                foreach (DeserializedInstance member in deserializedClass.Members)
                    this.Visit(member, environments, path);
            }

            DeserializedMember deserializedMember = instance as DeserializedMember;
            if (deserializedMember != null)
                this.Visit(deserializedMember.Value, environments, path);

            DeserializedPrimitive primitive = instance as DeserializedPrimitive;
            if (primitive != null)
                this.Visit(primitive.Value as DeserializedInstance, environments, path);

            path.Remove(instance);
        }
    }
}
