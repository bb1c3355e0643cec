/*
 * A plain name/value string pair, used as one entry of EventFilter.FilteredProperties.
 */
namespace Ellavan.O365.AzureAd.GraphApiLogons
{
    public class FilterProperty
    {
        private string m_name;
        private string m_value;

        public string Name { get { return m_name; } set { m_name = value; } }
        public string Value { get { return m_value; } set { m_value = value; } }

    }
}
