/*
 * Exception that carries an item's name and id alongside the message. Both constructors store the
 * same two values, and the second also chains an inner exception. ExistingItemId returns the id
 * given at construction.
 */
using System;

namespace Ellavan.Auditing.Workflow
{
    public class DuplicateItemException : Exception
    {
        private readonly string _itemName;
        private readonly Guid _itemId;

        public DuplicateItemException(string message, string itemName, Guid itemId) : base(message)
        {
            _itemName = itemName;
            _itemId = itemId;
        }

        public DuplicateItemException(string message, Exception innerException, string itemName, Guid itemId) : base(message, innerException)
        {
            _itemName = itemName;
            _itemId = itemId;
        }

        public string ItemName
        {
            get { return this._itemName; }
        }

        public Guid ExistingItemId
        {
            get { return this._itemId; }
        }
    }
}
