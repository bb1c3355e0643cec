using System.Collections.Generic;

namespace Ellavan.Common.Services.IO
{
    /// <summary>
    /// The properties of an object in its one-line text form: plain ones and multi-value ones.
    /// </summary>
    public class ObjectTextModel
    {
        private readonly Dictionary<string, string> m_properties = new Dictionary<string, string>();
        private readonly Dictionary<string, IEnumerable<string>> m_mutiValueProperties = new Dictionary<string, IEnumerable<string>>();

        public IDictionary<string, string> Properties
        {
            get { return m_properties; }
        }

        public IDictionary<string, IEnumerable<string>> MutiValueProperties
        {
            get { return m_mutiValueProperties; }
        }
    }
}
