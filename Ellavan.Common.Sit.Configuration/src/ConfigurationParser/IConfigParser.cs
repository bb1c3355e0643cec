/*
 * Parser contract that takes a TSource through Parse and is itself an IProvider of TValue, with
 * SetException accepting an exception.
 */
using Ellavan.Common.Sit.Provider;
using System;

namespace Ellavan.Common.Sit.Configuration.ConfigurationParser
{
    public interface IConfigParser<in TSource, out TValue> : IProvider<TValue>
    {
        void SetException(Exception ex);
        /// <param name="instance">node|section</param>
        void Parse(TSource instance);
    }
}
