/*
 * Resolves a name for a data string: the subclass's Parse turns the string into a ContainerItem,
 * which is looked up in a resolver built from the given dictionary and the same Parse delegate.
 */
using System;
using System.Collections.Generic;

namespace Ellavan.Auditing.Services.Lists
{
    public abstract class BaseNameContainer : INameContainer
    {
        private readonly ContainerItemResolver map;

        protected BaseNameContainer(IDictionary<string, string> items)
        {
            this.map = new ContainerItemResolver(items, new Func<string, ContainerItem>(Parse));
        }

        protected abstract ContainerItem Parse(string data);

        public string ItemName(string data)
        {
            ContainerItem key = Parse(data);

            return this.map.Resolve(key);
        }        
    }
}
