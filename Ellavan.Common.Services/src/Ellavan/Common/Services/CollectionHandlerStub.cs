/*
 * Pass-through handler that returns the given sequence itself, neither filtered nor copied.
 */
using System.Collections.Generic;

namespace Ellavan.Common.Services
{
    public class CollectionHandlerStub<T> : ICollectionHandler<T>
    {
        public IEnumerable<T> Handle(IEnumerable<T> collection)
        {
            return collection;
        }
    }
}
