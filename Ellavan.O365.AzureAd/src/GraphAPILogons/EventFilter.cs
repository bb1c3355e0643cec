/*
 * A named filter holding an editable collection of name/value properties; it starts with a null
 * name and an empty collection, and both can be replaced.
 */
using System.Collections.ObjectModel;

namespace Ellavan.O365.AzureAd.GraphApiLogons
{
    public class EventFilter
    {
        private string m_name = null;

        private Collection<FilterProperty> m_filteredProperties = new Collection<FilterProperty>();
        public EventFilter()
        {
        }

        public string Name { get { return m_name; } set { m_name = value; } }

        public Collection<FilterProperty> FilteredProperties { get { return m_filteredProperties; } set { m_filteredProperties = value; } }
    }
}
