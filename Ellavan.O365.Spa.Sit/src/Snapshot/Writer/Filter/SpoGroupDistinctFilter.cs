using System;
using System.Collections.Generic;

using Ellavan.O365.Spa.Sit.Snapshot.Entity.SiteCollection;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Consumer;

namespace Ellavan.O365.Spa.Sit.Snapshot.Writer.Filter
{
    /// <summary>
    /// Изымает сущности, которые уже были записаны в потребитель.
    /// Для поиска дубликатов используется числовой идентификатор.
    /// </summary>
    internal class SpoGroupDistinctFilter : IDisposableConsumer<SpoGroup>
    {
        /// <summary>
        /// Множество записанных идентификаторов.
        /// </summary>
        private readonly HashSet<int> idsWritedInLevels;

        /// <summary>
        /// Потребитель сущностей.
        /// </summary>
        private readonly IDisposableConsumer<SpoGroup> consumer;

        /// <summary>
        /// Инициализировать новый экземпляр объекта <see cref="SpoGroupDistinctFilter"/>.
        /// </summary>
        /// <param name="consumer">Потребитель сущностей.</param>
        public SpoGroupDistinctFilter(IDisposableConsumer<SpoGroup> consumer) : this()
        {
            this.consumer = consumer.IfNullElseReturn();
        }

        /// <summary>
        /// Инициализировать новый экземпляр объекта <see cref="SpoGroupDistinctFilter"/>.
        /// </summary>
        private SpoGroupDistinctFilter()
        {
            // Kept for the filter's lifetime, so an id written once is never forwarded again
            // through this instance.
            this.idsWritedInLevels = new HashSet<int>();
        }

        public void Put(SpoGroup entity)
        {
            // Only the first entity with a given Id is forwarded; later ones with the same Id are
            // dropped even if other fields differ.
            if (!this.idsWritedInLevels.Contains(entity.Id))
            {
                this.consumer.Put(entity);
                // Recorded after a successful Put, so a failed write leaves the id retryable.
                this.idsWritedInLevels.Add(entity.Id);
            }
        }

        public void Put(IEnumerable<SpoGroup> container)
        {
            foreach (var entity in container)
            {
                // Routes through the single-entity Put so batch and single writes share one set of
                // seen ids: ids 5, 5, 7 forward only 5 and 7.
                this.Put(entity);
            }
        }

        /// <summary>
        /// The filter owns the wrapped consumer and disposes it with itself.
        /// </summary>
        public void Dispose()
        {
            this.consumer.Dispose();
        }
    }
}
