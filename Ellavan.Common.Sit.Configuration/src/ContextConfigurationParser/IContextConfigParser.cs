/*
 * Same shape as IConfigParser, but it inherits the two-parameter IProvider<TContext, TValue>, and
 * TContext is marked in, so it is only ever an input.
 */
using Ellavan.Common.Sit.Provider;
using System;

namespace Ellavan.Common.Sit.Configuration.ContextConfigurationParser
{
    public interface IContextConfigParser<in TSource, in TContext, out TValue> : IProvider<TContext, TValue>
    {
        void SetException(Exception ex);
        /// <param name="instance">node|section</param>
        void Parse(TSource instance);
    }
}
