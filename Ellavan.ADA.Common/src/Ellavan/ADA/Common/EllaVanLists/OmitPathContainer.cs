/*
 * Parses path rows without splitting on dots, so dotted paths stay whole in ObjectType; colon
 * prefix splitting follows the constructor flag, which is on by default.
 */
using System.Collections.Generic;

namespace Ellavan.ADA.Common.EllavanLists
{
    public class OmitPathContainer: BaseOmitContainer
    {
        private readonly bool m_supportPrefixes;

        public OmitPathContainer(IEnumerable<string> items, bool prefixSupported = true) : base(items)
        {
            m_supportPrefixes = prefixSupported;
        }

        protected override ContainerItem Parse(string data)
        {
            return EllaVanListsUtils.ParseOmitListRow(data, true, m_supportPrefixes);
        }
    }
}
