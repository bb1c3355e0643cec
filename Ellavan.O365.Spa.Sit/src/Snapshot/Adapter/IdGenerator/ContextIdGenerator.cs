/*
 * Gives each context a stable integer id under a lock, and records which ids were first made
 * through the sharing-link path so they can be listed as fake-context pairs. GenerateId and
 * GenerateIdFromSharingLink share idMap and the id generator, so a context gets the same id
 * whichever path sees it first. GenerateId also drops the context from the fake set, so Get
 * reports only contexts that were seen through a sharing link and never through GenerateId.
 */
using System.Collections.Generic;
using System.Linq;
using Ellavan.O365.Spa.Sit.Snapshot.Adapter.IdGenerator.FakeContext;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.IdGenerator;
using Ellavan.Spa.Common.Provider;

namespace Ellavan.O365.Spa.Sit.Snapshot.Adapter.IdGenerator
{
    public class ContextIdGenerator<TContext>: IContextIdGenerator<TContext>, ISharingLinkContextIdGenerator<TContext>, IProvider<IEnumerable<FakeContextRaw<TContext>>>
    {
        private readonly ILockPolicy lockPolicy;
        private readonly IIdGenerator idGenerator;        
        private readonly IDictionary<TContext, int> idMap;
        private readonly IDictionary<TContext, int> generatedFakeIds;

        /// <summary>
        /// Lost from the file; written from SiteCollectionConsumerAdapter's calls: an empty map, or
        /// a seeded one whose new ids follow its highest, with a lock of the generator's own.
        /// </summary>
        public ContextIdGenerator()
            : this(new Dictionary<TContext, int>())
        {
        }

        /// <summary>
        /// A null or empty map seeds the generator with 0, and a null map then reaches the null
        /// check in the main constructor; the map {a:3, b:7} seeds it with 7.
        /// </summary>
        public ContextIdGenerator(IDictionary<TContext, int> idMap)
            : this(idMap, new IdGeneratorInterlocked(idMap == null || idMap.Count == 0 ? 0 : idMap.Values.Max()), new MonitorResourceLock())
        {
        }

        public ContextIdGenerator(IDictionary<TContext, int> idMap, IIdGenerator idGenerator, ILockPolicy lockPolicy)
        {
            this.idMap = Throw.IfNullElseReturn(idMap, nameof(idMap));
            this.idGenerator = Throw.IfNullElseReturn(idGenerator, (nameof(idGenerator)));
            this.lockPolicy = Throw.IfNullElseReturn(lockPolicy, (nameof(lockPolicy)));

	        // This set always starts empty, even when idMap is seeded, so seeded contexts never
	        // show up in Get.
	        this.generatedFakeIds = new Dictionary<TContext, int>();
        }

        public int GenerateId(TContext context)
        {
            int id;
            using (new AutoLock(lockPolicy))
            {
                if (!idMap.ContainsKey(context))
                {
                    // Only the first call for a context draws a new id, and later calls return the
                    // stored one.
                    idMap[context] = idGenerator.GenerateId();
                }

	            // Once a context comes through this regular path it no longer counts as fake.
	            if (generatedFakeIds.ContainsKey(context))
	            {
		            this.generatedFakeIds.Remove(context);
	            }

                id = idMap[context];
            }
            return id;
        }

	    public int GenerateIdFromSharingLink(TContext context)
	    {
		    int id;
		    using (new AutoLock(lockPolicy))
		    {
			    if (!idMap.ContainsKey(context))
			    {
				    idMap[context] = idGenerator.GenerateId();
					// Only contexts that are new to idMap here are recorded as fake, so a context
					// already known from GenerateId is never added.
					this.generatedFakeIds.Add(context, idMap[context]);
			    }

				id = idMap[context];
		    }
		    return id;
	    }

		public IEnumerable<FakeContextRaw<TContext>> Get()
		{
			// Select is deferred, so the pairs reflect the set as it stands when the caller
			// enumerates them, not when Get is called.
			return this.generatedFakeIds.Select(idMapElement => new FakeContextRaw<TContext>(idMapElement.Key, idMapElement.Value));
		}
	}
}
