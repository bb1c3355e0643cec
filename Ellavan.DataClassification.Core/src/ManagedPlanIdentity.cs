/*
 * Plain mutable holder pairing a name with a list of strings; Items is null until assigned, and
 * the setter stores the caller's list itself rather than a copy.
 */
using System.Collections.Generic;

namespace Ellavan.DataClassification.Core
{
    internal class ManagedPlanIdentity
    {
        private string _name;
        private List<string> _items;

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public List<string> Items
        {
            get { return _items; }
            set { _items = value; }
        }
    }
}
