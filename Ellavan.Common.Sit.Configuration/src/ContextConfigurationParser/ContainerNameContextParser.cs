/*
 * Maps each container key to a display name parsed from that container's node. Unlike the base
 * class, Get falls back to the container's GUID text for a key with no map entry. It throws a
 * stored parse error only when the key has no entry.
 */
using System;
using System.Collections.Generic;
using Ellavan.AuditCore;
using Ellavan.Common.Sit.Configuration.ConfigurationParser;
using Ellavan.Common.Sit.Converter;
using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.Tracer;

namespace Ellavan.Common.Sit.Configuration.ContextConfigurationParser
{
    public class ContainerNameContextParser : ConfigurationContextParser<ICollection<IACNode>, IACNode, ContainerKey, string>
    {
        public ContainerNameContextParser(IConverter<IACNode, string> converter, ITracer tracer)
            : base(converter, tracer)
        {
        }

        /// <summary>
        /// A key with an entry always goes to base.Get, which still throws if a stored exception
        /// exists. The fallback path throws only when no entry exists.
        /// </summary>
        public override string Get(ContainerKey context)
        {
            if (map.ContainsKey(context))
                return base.Get(context);

            if (innerException != null)
                throw new Exception(innerException.Message, innerException);

            // Fallback for unknown keys. For example, a key whose Id is
            // 3f2504e0-4f89-11d3-9a0c-0305e82c3301 returns that text in Guid's default hyphenated
            // format.
            return context.Id.ToString();
        }

        protected override void UpdateMap(ICollection<IACNode> nodes)
        {
            foreach (var node in nodes)
            {
                var key = new ContainerKey(Guid.Parse(node.Name));
                existInputs.Add(key);
                var tracer = new TracerDecorator(this.tracer, key);
                IConfigParser<IACNode, string> parser = null;
                if (map.ContainsKey(key))
                {
                    parser = map.Get(key);
                }
                else
                    parser = new ConfigurationParser<IACNode, string>(converter, tracer);
                // The whole node goes to the converter. Unlike the other container parsers, no
                // raw-data wrapper is built.
                parser.Parse(node);
                map.Set(key, parser);
            }
        }
    }
}
