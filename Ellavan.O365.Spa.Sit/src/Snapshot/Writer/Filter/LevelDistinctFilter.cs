using System;
using System.Collections.Generic;

using Ellavan.O365.Spa.Sit.Snapshot.Entity.Common;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Consumer;

namespace Ellavan.O365.Spa.Sit.Snapshot.Writer.Filter
{
    /// <summary>
    /// Изымает сущности, которые уже были записаны в потребитель.
    /// </summary>
    internal class LevelDistinctFilter : IDisposableConsumer<Level>
    {
        /// <summary>
        /// Множество записанных идентификаторов.
        /// </summary>
        private HashSet<int> writedIds;

        /// <summary>
        /// Потребитель сущностей.
        /// </summary>
        private readonly IDisposableConsumer<Level> consumer;

        /// <summary>
        /// Инициализировать новый экземпляр объекта <see cref="LevelDistinctFilter"/>.
        /// </summary>
        /// <param name="consumer">Потребитель сущностей.</param>
        public LevelDistinctFilter(IDisposableConsumer<Level> consumer) : this()
        {
            this.consumer = consumer.IfNullElseReturn();
        }

        /// <summary>
        /// Инициализировать новый экземпляр объекта <see cref="LevelDistinctFilter"/>.
        /// </summary>
        private LevelDistinctFilter()
        {
            // Identifiers seen so far; it lives as long as the filter, so duplicates are dropped
            // across all Put calls, not just within one batch.
            this.writedIds = new HashSet<int>();
        }
 
        public void Put(Level entity) =>
            this.Distinct(entity);

        /// <summary>
        /// Each element goes through the same check, so duplicates inside one container are dropped
        /// too: ids 1, 2, 1 forward only 1 and 2.
        /// </summary>
        public void Put(IEnumerable<Level> container)
        {
            foreach (var entity in container)
            {
                this.Distinct(entity);
            }

        }

        /// <summary>
        /// Фильтровать по идентификатору.
        /// </summary>
        /// <param name="entity">Сущность для проверки.</param>
        private void Distinct(Level entity)
        {
            // The id is recorded only after the consumer accepts the entity, so if Put throws the
            // same id can be sent again.
            if (!this.writedIds.Contains(entity.Id))
            {
                this.consumer.Put(entity);
                this.writedIds.Add(entity.Id);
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
