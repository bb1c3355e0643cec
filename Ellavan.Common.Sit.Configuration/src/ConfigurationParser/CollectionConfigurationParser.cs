// Lost from the decompiled tree, written from its callers (the context parsers and
// ConfigurationProviderFactory): a ConfigurationParser whose result is a collection. A new result
// counts as a change when its items differ from the last ones, whatever their order, and each item
// is traced on its own line.
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Common.Sit.Converter;
using Ellavan.Common.Sit.Tracer;

namespace Ellavan.Common.Sit.Configuration.ConfigurationParser
{
    public class CollectionConfigurationParser<TIn, TOut, TItem> : ConfigurationParser<TIn, TOut>
        where TOut : IEnumerable<TItem>
    {
        public CollectionConfigurationParser(IConverter<TIn, TOut> converter, ITracer tracer)
            : base(converter, tracer)
        {
        }

        protected override bool IsConfigurationChanged()
        {
            if (parseResult.Result == null)
                return false;
            if (oldResult == null || oldResult.Result == null)
                return true;
            var oldItems = oldResult.Result.ToList();
            var newItems = parseResult.Result.ToList();
            return oldItems.Count != newItems.Count || newItems.Except(oldItems).Any();
        }

        protected override void TraceResults()
        {
            var lines = parseResult.Result.Select(item => item == null ? "null" : item.ToString());
            tracer.Info("Parse result:" + Environment.NewLine + string.Join(Environment.NewLine, lines));
        }
    }

    /// <summary>
    /// The name ConfigurationProviderFactory uses for the collection parser of its top-level
    /// results (container states, common services).
    /// </summary>
    public class ObserverConverterDecorator<TIn, TOut, TItem> : CollectionConfigurationParser<TIn, TOut, TItem>
        where TOut : IEnumerable<TItem>
    {
        public ObserverConverterDecorator(IConverter<TIn, TOut> converter, ITracer tracer)
            : base(converter, tracer)
        {
        }
    }
}
