/*
 * Builds an index from keys, taken from each item by the key selector, to the list of stream
 * positions where items with that key were written. Positions are added in call order, so each
 * list keeps write order and can hold the same position twice. The reader constructor seeds the
 * index so that new appends extend a loaded map. Commit hands the whole dictionary to the writer
 * and clears nothing, so a later commit includes earlier entries too.
 */
using System;
using System.Collections.Generic;
using Ellavan.Common.Services.IO;

namespace Ellavan.Auditing.Services.MapServices
{
    public class MapCreator<TKey, TValue> : IMapCreator<TValue>
    {
        private readonly Func<TValue, TKey> keySelector;        
        private readonly IObjectWriter<Dictionary<TKey, List<long>>> mapWriter;        
        /// <summary>
        /// Protected so derived creators can expose the live index.
        /// </summary>
        protected readonly Dictionary<TKey, List<long>> DictionaryMap = new Dictionary<TKey, List<long>>();

        public MapCreator(Func<TValue, TKey> keySelector, IObjectWriter<Dictionary<TKey, List<long>>> mapWriter)
        {
            this.keySelector = keySelector;
            this.mapWriter = mapWriter;
        }

        public MapCreator(Func<TValue, TKey> keySelector, IObjectWriter<Dictionary<TKey, List<long>>> writer, IObjectReader<Dictionary<TKey, List<long>>> reader)
        {
            this.keySelector = keySelector;
            this.mapWriter = writer;
            foreach (var record in reader.Read())
            {
                // Dictionary.Add throws if the reader yields the same key twice.
                DictionaryMap.Add(record.Key, record.Value);
            }
        }

        public virtual void Append(TValue item, long streamPosition)
        {
            var key = keySelector(item);
            // Items with a null key are skipped. Otherwise, key "A" appended at 0 and then at 120
            // gives A: [0, 120].
            if (key == null) return;
            if (DictionaryMap.TryGetValue(key, out var streamPositions))
            {
                streamPositions.Add(streamPosition);
            }
            else
            {
                streamPositions = new List<long> { streamPosition };
                DictionaryMap[key] = streamPositions;
            }
        }

        /// <summary>
        /// Drops one stream position from the item's key, so a record whose key changed is no
        /// longer found under the old key.
        /// </summary>
        public void Remove(TValue item, long streamPosition)
        {
            var key = keySelector(item);
            // List.Remove drops only the first matching position, and the key stays in the map
            // even if its list becomes empty.
            if (key != null && DictionaryMap.TryGetValue(key, out var streamPositions))
                streamPositions.Remove(streamPosition);
        }

        public void Commit()
        {
            mapWriter.Write(DictionaryMap);
        }
    }
}
