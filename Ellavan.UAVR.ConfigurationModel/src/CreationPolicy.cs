/*
 * Adapts a delegate to ICreationPolicy, so Create only forwards a node to the supplied factory and
 * returns what it builds.
 */
using Ellavan.AuditCore;

namespace Ellavan.UAVR.ConfigurationModel
{
    public class CreationPolicy<T> : ICreationPolicy<T>
    {
        private readonly FactoryMethod factoryMethod;

        public CreationPolicy(FactoryMethod method)
        {
            factoryMethod = method;
        }

        public T Create(IACNode node)
        {
            return factoryMethod(node);
        }

        public delegate T FactoryMethod(IACNode node);
    }
}
