// Written from its callers (147's snapshot adapters and converters, 126's ContextIdGenerator): the
// product's id generators of Ellavan.Spa.Common.IdGenerator, missing from the tree. A snapshot gives
// every written record a number; IIdGenerator hands out the next one, IContextIdGenerator the same
// one for the same key each time it is asked.
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Ellavan.Spa.Common.IdGenerator
{
    public interface IIdGenerator
    {
        int GenerateId();
    }

    public interface IContextIdGenerator<in TContext>
    {
        int GenerateId(TContext context);
    }

    /// <summary>Thread-safe counter: each call returns the number after the last one handed out.</summary>
    public class IdGeneratorInterlocked : IIdGenerator
    {
        private int lastId;

        public IdGeneratorInterlocked()
            : this(0)
        {
        }

        /// <param name="lastId">The number before the first one handed out.</param>
        public IdGeneratorInterlocked(int lastId)
        {
            this.lastId = lastId;
        }

        public int GenerateId()
        {
            return Interlocked.Increment(ref lastId);
        }
    }

    /// <summary>
    /// Gives a key the id already in its map, or the next free one (after the highest seeded id) on
    /// first sight. Thread-safe.
    /// </summary>
    public class MapContextIdGenerator<TContext> : IContextIdGenerator<TContext>
    {
        private readonly IDictionary<TContext, int> idMap;
        private readonly object sync = new object();
        private int nextId;

        public MapContextIdGenerator()
            : this(new Dictionary<TContext, int>())
        {
        }

        public MapContextIdGenerator(IDictionary<TContext, int> idMap)
        {
            this.idMap = Ellavan.Common.Sit.Throw.IfNullElseReturn(idMap, nameof(idMap));
            nextId = idMap.Count == 0 ? 0 : idMap.Values.Max() + 1;
        }

        public int GenerateId(TContext context)
        {
            lock (sync)
            {
                if (!idMap.TryGetValue(context, out int id))
                {
                    id = nextId++;
                    idMap.Add(context, id);
                }
                return id;
            }
        }
    }
}
