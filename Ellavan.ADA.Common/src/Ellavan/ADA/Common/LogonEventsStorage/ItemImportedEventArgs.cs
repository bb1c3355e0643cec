/*
 * Event data holding an imported item's name, which the constructor sets once through a private
 * setter and which is exposed only for reading.
 */
using System;

namespace Ellavan.ADA.Common.LogonEventsStorage
{
    public class ItemImportedEventArgs : EventArgs
    {
        private string m_itemName;

        public ItemImportedEventArgs(string itemName)
        {
            SetItemName(itemName);
        }

        public string ItemName
        {
            get
            {
                return m_itemName;
            }
        }

        private void SetItemName(string value)
        {
            m_itemName = value;
        }
    }
}
