namespace Ellavan.O365.Spa.Core.Audit
{
    using System.Collections.ObjectModel;

    /// <summary>Holds collected events and custom events.</summary>
    public class EventCollection<T, TCustomType>
    {
        /// <summary>
        /// Indicator whether the end of collection is reached
        /// </summary>
        private bool _hasMoreItems;

        /// <summary>
        /// collection of events
        /// </summary>
        private Collection<T> _items;

        /// <summary>
        /// collection of custom events
        /// </summary>
        private Collection<TCustomType> _customItems;

        /// <summary>Initializes a new instance of the EventCollection class.</summary>
        public EventCollection()
        {
            // Both collections start empty rather than null, so callers can add to Items and
            // CustomItems straight away.
            this.ResetItems();
            this.ResetCustomItems();
            this.HasMoreItems = false;
        }

        /// <summary>Gets or sets a value indicating whether more items are available.</summary>
        public bool HasMoreItems { get { return this._hasMoreItems; } set { this._hasMoreItems = value; } }

        /// <summary>Gets list of T items.</summary>
        public Collection<T> Items { get { return this._items; } }

        /// <summary>Gets list of custom items.</summary>
        public Collection<TCustomType> CustomItems { get { return this._customItems; } }

        /// <summary>Set _items to a new collection.</summary>
        public void ResetItems()
        {
            // This swaps in a new instance instead of clearing, so a reference obtained earlier
            // from Items keeps its old contents.
            this._items = new Collection<T>();
        }

        /// <summary>Set _customItems to a new collection.</summary>
        public void ResetCustomItems()
        {
            // As with ResetItems, a previously returned CustomItems reference is left untouched.
            this._customItems = new Collection<TCustomType>();
        }
    }
}
