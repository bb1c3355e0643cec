/*
 * Looks values up by context in a read-only dictionary given at construction. A context with no
 * entry makes the dictionary's indexer throw KeyNotFoundException.
 */
using System.Collections.Generic;

namespace Ellavan.Common.Sit.Provider
{
    public class DictionaryProvider<TContext, T> : IProvider<TContext, T>
    {
        readonly IReadOnlyDictionary<TContext, T> _dictionary;

        public DictionaryProvider(IReadOnlyDictionary<TContext, T> dictionary)
        {
            Throw.IfNull(dictionary, ExceptionStrings.Param_dictionary);
            _dictionary = dictionary;
        }

        public T Get(TContext context)
        {
            return _dictionary[context];
        }
    }
}
