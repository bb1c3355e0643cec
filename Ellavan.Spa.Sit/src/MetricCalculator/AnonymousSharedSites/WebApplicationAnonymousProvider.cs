/*
 * Collects Anonymous entries as a consumer and returns them, in the order they were put, as a
 * provider.
 */
namespace Ellavan.Spa.Sit.MetricCalculator.AnonymousSharedSites
{
    using System.Collections.Generic;
    using Ellavan.Spa.Common.Consumer;
    using Ellavan.Spa.Common.Provider;
    using Ellavan.Spa.Sit.Snapshot.Entity.Common;

    internal sealed class WebApplicationAnonymousProvider : IDisposableConsumer<Anonymous>, IProvider<IList<Anonymous>>
    {
        private IList<Anonymous> anonymousInfo;

        public WebApplicationAnonymousProvider()
        {
            anonymousInfo = new List<Anonymous>();
        }

        public void Put(Anonymous anonymous)
        {
            this.anonymousInfo.Add(anonymous);
        }

        public void Put(IEnumerable<Anonymous> items)
        {
            foreach (Anonymous item in items)
            {
                this.anonymousInfo.Add(item);
            }
        }

        /// <summary>
        /// Does nothing, so the list stays readable after disposal.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Returns the live list, not a copy. Entries put after this call also appear in it.
        /// </summary>
        public IList<Anonymous> Get()
        {
            return anonymousInfo;
        }
    }
}
