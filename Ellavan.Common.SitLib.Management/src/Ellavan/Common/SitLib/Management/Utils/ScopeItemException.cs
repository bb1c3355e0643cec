/*
 * Exception that carries the name and id of the scope item it concerns, along with the message;
 * both are set once in the constructor and exposed through read-only properties.
 */
using System;

namespace Ellavan.Common.SitLib.Management.Utils
{
    public class ScopeItemException : Exception
    {
        private string _itemName;
        private string _itemId;

        public ScopeItemException(string itemName, string itemId, string message)
            :base(message)
        {
            ScopeItemName = itemName;
            ScopeItemId = itemId;
        }        

        public string ScopeItemName
        {
            get
            {
                return this._itemName;
            }
            private set
            {
                this._itemName = value;
            }
        }

        public string ScopeItemId
        {
            get
            {
                return this._itemId;
            }
            private set
            {
                this._itemId = value;
            }
        }
    }
}
