/*
 * Processor that reads one value per item through the supplied getter and adds it to a list in
 * processing order, returning true so it does not stop a chain. GetProperties returns that live
 * list, which ResetProperties empties.
 */
using System.Collections.Generic;

namespace Ellavan.Auditing.Services
{
    public class PropertyGrabber<T, TProp> : Processor<T>
    {
        private readonly System.Func<T, TProp> _propGetter;
        private readonly List<TProp> _properties = new List<TProp>();

        public PropertyGrabber(System.Func<T, TProp> propGetter)
        {
            _propGetter = propGetter;
        }

        protected override bool ProcessCore(T item)
        {
            TProp prop = _propGetter(item);
            _properties.Add(prop);
            return true;
        }

        public IEnumerable<TProp> GetProperties() => _properties;

        public void ResetProperties() => _properties.Clear();
    }
}
