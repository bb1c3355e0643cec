/*
 * A collector context holding a single scope item, given at construction and replaceable through
 * the ScopeItem property.
 */
using System.Collections.Concurrent;
using Ellavan.O365.Teams.Common.Configuration.Model;

namespace Ellavan.O365.Teams.Common
{
    public class SingleItemCollectorContext : CollectorContext
    {
        private ScopeItem m_scopeItem;

        public SingleItemCollectorContext(ScopeItem scopeItem)
        {
            ScopeItem = scopeItem;
        }

        public ScopeItem ScopeItem
        {
            get { return m_scopeItem; }
            set { m_scopeItem = value; }
        }
    }
}
