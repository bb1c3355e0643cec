/*
 * Base for parsers that turn a batch of nodes into a map from a context key to a per-key config
 * parser. Parse clears the list of keys seen, lets the subclass's UpdateMap fill or reuse parsers
 * for each node, and then drops map entries for keys not seen in this pass. Any failure other than
 * cancellation is stored and traced instead of thrown, and Get then rethrows it wrapped until a
 * later Parse succeeds.
 */
using System;
using System.Collections.Generic;
using Ellavan.Common.Sit.Configuration.ConfigurationParser;
using Ellavan.Common.Sit.Converter;
using Ellavan.Common.Sit.Provider;
using Ellavan.Common.Sit.Tracer;

namespace Ellavan.Common.Sit.Configuration.ContextConfigurationParser
{
    public abstract class ConfigurationContextParser<TNodes, TConverterIn, TIn, TOut> : IContextConfigParser<TNodes, TIn, TOut>, IProvider<TIn, TOut>
    {
        protected ILockableMap<TIn, IConfigParser<TConverterIn, TOut>> map;
        protected Exception innerException;
        /// <summary>
        /// Rebuilt at the start of every Parse. Subclasses add each key they handle, and the base
        /// uses the list to prune stale map entries.
        /// </summary>
        protected ICollection<TIn> existInputs;
        protected IConverter<TConverterIn, TOut> converter;
        protected readonly ITracer tracer;

        protected ConfigurationContextParser(IConverter<TConverterIn, TOut> converter, ITracer tracer)
        {
            map = new LockableMapWrapper<TIn, IConfigParser<TConverterIn, TOut>>();
            this.converter = Throw.IfNullElseReturn(converter, "converter");
            this.tracer = Throw.IfNullElseReturn(tracer, "tracer");
        }

        /// <summary>
        /// Only a successful Parse resets the recorded exception. After a failure, every later Get
        /// throws a new Exception that wraps it until then.
        /// </summary>
        public virtual TOut Get(TIn context)
        {
            if (innerException != null)
                throw new Exception(innerException.Message, innerException);
            // The key lookup and the final conversion are delegated to the map and to that key's
            // parser. What an unknown key does is decided by map.Get.
            return map.Get(context).Get();
        }

        public void SetException(Exception ex)
        {
            // Also callable from outside. It overwrites any earlier stored exception, so only the
            // most recent one is kept.
            innerException = ex;
            tracer.Error(ex.Message);
        }

        public void Parse(TNodes nodes)
        {
            // Created before the try, so a failed UpdateMap still leaves a fresh, possibly partial
            // list. Pruning is skipped in that case, because the exception jumps past
            // RemoveNonexistentKeys.
            existInputs = new List<TIn>();
            try
            {
                Throw.IfNull(nodes, "commonAndContainersNodes");
                UpdateMap(nodes);
                // Runs only after UpdateMap finishes. Keys absent from this batch lose their
                // parsers, so removed containers drop out of the map.
                map.RemoveNonexistentKeys(existInputs);
                innerException = null;
            }
            catch (OperationCanceledException)
            {
                // Cancellation is rethrown unchanged and is not recorded, so an earlier stored
                // exception stays as it was.
                throw;
            }
            catch (Exception ex)
            {
                // A failure leaves any entries already updated in this pass in place, but later
                // Get calls throw until a Parse succeeds.
                SetException(ex);
            }
        }

        protected abstract void UpdateMap(TNodes nodes);
    }
}
