/*
 * Merges a run of items into one: the first item of a sequence receives the expanded values
 * selected from every later item, and only that first item is returned.
 */
namespace Ellavan.O365.AzureAd.Snapshot
{
    using System.Collections.Generic;

    public class ExpandCollectionHandler<T, TExpanded> : Ellavan.Common.Services.ICollectionHandler<T>
    {
        private readonly System.Func<T, System.Collections.Generic.IEnumerable<TExpanded>> expandFieldSelect;

        private readonly System.Action<T, System.Collections.Generic.IEnumerable<TExpanded>> expandFieldApend;

        public ExpandCollectionHandler(System.Func<T, System.Collections.Generic.IEnumerable<TExpanded>> expandFieldSelect, System.Action<T, System.Collections.Generic.IEnumerable<TExpanded>> expandFieldApend)
        {
            this.expandFieldSelect = expandFieldSelect;
            this.expandFieldApend = expandFieldApend;
        }

        /// <summary>
        /// Lazy iterator that runs only when enumerated and yields exactly one value. For items A,
        /// B, C the appender is called with (A, select(B)), then (A, select(C)), and A is yielded;
        /// an empty input yields default(T).
        /// </summary>
        public System.Collections.Generic.IEnumerable<T> Handle(System.Collections.Generic.IEnumerable<T> collection)
        {
            T last = default(T);
            bool first = true;

            foreach (var across in collection)
            {
                if (first)
                {
                    last = across;
                    first = false;
                }
                else
                {
                    var addProps = this.expandFieldSelect(across);
                    this.expandFieldApend(last, addProps);
                }
            }

            yield return last;
        }
    }
}
