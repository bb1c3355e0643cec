/*
 * Adapts a delegate to IConsumer, invoking it once per item, in enumeration order.
 */
namespace Ellavan.Spa.Sit.MetricCalculator.DocumentsCount
{
    using System;
    using System.Collections.Generic;
    using Ellavan.Spa.Common.Consumer;

    internal class ActionConsumer<T> : IConsumer<T>
    {
        private readonly Action<T> action;

        public ActionConsumer(Action<T> action)
        {
            this.action = action;
        }

        public void Put(T item)
        {
            this.action(item);
        }

        public void Put(IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                this.action(item);
            }
        }
    }
}
