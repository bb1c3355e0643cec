/*
 * Adapts a delegate to IConverter: Convert calls it directly, and a null delegate is rejected at
 * construction.
 */
using System;
namespace Ellavan.Common.Sit.Converter
{
    public class FunctionConverter<TIn,TOut> : IConverter<TIn,TOut>
    {
        private readonly Func<TIn, TOut> function;
        public FunctionConverter(Func<TIn, TOut> function)
        {
            this.function = function ?? throw new ArgumentNullException(nameof(function));
        }
        public TOut Convert(TIn instance)
        {
            return function(instance);
        }
    }
}
