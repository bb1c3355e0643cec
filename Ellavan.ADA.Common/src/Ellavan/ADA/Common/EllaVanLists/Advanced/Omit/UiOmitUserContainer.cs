/*
 * Omit container seeded from the Value of each exclude object the IUiOmitList reports, with rows
 * parsed with both ParseOmitListRow flags off. When the queried text equals the omitted-users list
 * name, ignoring case, Contains checks only the exact and "*" fallback entries and skips wildcard
 * entries; any other text uses the base check.
 */
using System.Collections.Generic;
using System.Linq;
using Ellavan.ADA.Common.EllavanLists;
using Ellavan.AuditCoreHelpers.OmitLists;

namespace Ellavan.ADA.Common.EllaVanLists.Advanced.Omit
{
    public class UiOmitUserContainer : BaseOmitContainer
    {
        public UiOmitUserContainer(IUiOmitList uiOmitList)
            : base(GetUsersFromUiOmitListContainer(uiOmitList))
        {
        }

        private static IEnumerable<string> GetUsersFromUiOmitListContainer(IUiOmitList uiOmitList)
        {
            return uiOmitList.GetExcludeObjects().Select(x => x.Value);
        }

        public override bool Contains(string data)
        {
            if (data.EqualsCaseInsensitive(EllaVanListNames.OmittedUsers.ToString()))
            {
                var item = Parse(data);

                return item != null && DataContains(item);
            }

            return base.Contains(data);
        }

        protected override ContainerItem Parse(string data)
        {
            return EllaVanListsUtils.ParseOmitListRow(data, false, false);
        }
    }
}
