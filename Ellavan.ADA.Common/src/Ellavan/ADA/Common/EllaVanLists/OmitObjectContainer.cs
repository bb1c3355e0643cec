/*
 * Parses list rows into object entries: rows with a dot yield null, and the others go through
 * ParseOmitListRow with colon prefixes split off.
 */
using System.Linq;

namespace Ellavan.ADA.Common.EllavanLists
{
    public class OmitObjectContainer: BaseOmitContainer
    {
        public OmitObjectContainer(System.Collections.Generic.IEnumerable<string> items)
            : base(items)
        {
        }

        protected override ContainerItem Parse(string data)
        {
            ContainerItem containerItem = null;

            if (!data.Contains('.'))
            {
                containerItem = EllaVanListsUtils.ParseOmitListRow(data, false, true);
            }

            return containerItem;
        }
    }
}
