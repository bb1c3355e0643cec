/*
 * Wraps a Dictionary so each operation runs under a lock on the inner dictionary. TryAdd keeps the
 * first value stored for a key and hands back that existing value when the key is already present.
 */
using System;
using System.Collections.Generic;
using System.Linq;

internal sealed class ThreadSafeDictionary<TKey, TValue>
{
    private readonly Dictionary<TKey, TValue> items = new Dictionary<TKey, TValue>();

    public bool ContainsKey(TKey key)
    {
        lock (items)
        {
            return items.ContainsKey(key);
        }
    }

    public bool TryAdd(TKey key, TValue value, out TValue existing)
    {
        lock (items)
        {
            if (items.TryGetValue(key, out existing))
            {
                return false;
            }

            items.Add(key, value);
            return true;
        }
    }

    public bool Remove(TKey key)
    {
        lock (items)
        {
            return items.Remove(key);
        }
    }

    public void ForEach(Action<KeyValuePair<TKey, TValue>> action)
    {
        lock (items)
        {
            // Iterates a copy while still holding the lock, so other threads wait until the loop
            // ends. Because the lock is reentrant, the action may call back into this instance on
            // the same thread, and changes it makes won't break the loop.
            KeyValuePair<TKey, TValue>[] array = items.ToArray();
            for (int index = 0; index < array.Length; index++)
            {
                KeyValuePair<TKey, TValue> item = array[index];
                action.Invoke(item);
            }
        }
    }
}
