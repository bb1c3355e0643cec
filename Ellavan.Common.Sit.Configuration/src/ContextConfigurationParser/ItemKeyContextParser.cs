/*
 * Maps each container node to a parser that yields the ItemKeys found in it, and answers lookups
 * by ContainerKey. UpdateMap creates or reuses one CollectionConfigurationParser per container and
 * parses the whole container node with it. Get first surfaces any stored inner exception, then
 * falls back to an empty list for containers it has never seen.
 */
using Ellavan.Common.Sit.Configuration.ConfigurationParser;
using Ellavan.Common.Sit.Converter;
using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.OperationService.Keys;
using Ellavan.Common.Sit.Tracer;
using System;
using System.Collections.Generic;

namespace Ellavan.Common.Sit.Configuration.ContextConfigurationParser
{
    // Ellavan.Common.AuditCore (035) would take the name AuditCore here; Ellavan.AuditCore is meant.
    using AuditCore = global::Ellavan.AuditCore;

    public class ItemKeyContextParser : ConfigurationContextParser<ICollection<AuditCore.IACNode>, AuditCore.IACNode, ContainerKey, ICollection<ItemKey>>
    {
        public ItemKeyContextParser(IConverter<AuditCore.IACNode, ICollection<ItemKey>> converter, ITracer tracer)
            : base(converter, tracer)
        {
        }

        public override ICollection<ItemKey> Get(ContainerKey context)
        {
            // While innerException is set, every lookup fails: the stored exception is rethrown,
            // wrapped in a new Exception that carries the same message.
            if (this.innerException != null)
            {
                throw new Exception(this.innerException.Message, this.innerException);
            }

            if (!this.map.ContainsKey(context))
            {
                // An unknown container yields a fresh empty list rather than an error, so callers
                // can treat it like a container with no items.
                ICollection<Keys.ItemKey> result = new List<Keys.ItemKey>();
                return result;
            }

            return this.map.Get(context).Get();
        }

        protected override void UpdateMap(ICollection<AuditCore.IACNode> nodes)
        {
            foreach (AuditCore.IACNode container in nodes)
            {
                Keys.ContainerKey key = new Keys.ContainerKey(new Guid(container.Name));
                this.existInputs.Add(key);

                IConfigParser<AuditCore.IACNode, ICollection<ItemKey>> current;

                TracerDecorator decoratedTracer = new TracerDecorator(this.tracer, key);
                if (!this.map.ContainsKey(key))
                {
                    current = new CollectionConfigurationParser<AuditCore.IACNode, ICollection<ItemKey>, ItemKey>(this.converter, decoratedTracer);
                }
                else
                {
                    current = this.map.Get(key);
                }

                current.Parse(container);
                this.map.Set(key, current);
            }
        }
    }
}
