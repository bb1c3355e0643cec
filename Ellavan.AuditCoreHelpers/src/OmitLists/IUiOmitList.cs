/*
 * An omit list split into included and excluded objects, with an emptiness check.
 */
using System.Collections.Generic;

namespace Ellavan.AuditCoreHelpers.OmitLists
{
    public interface IUiOmitList
    {
        IEnumerable<IUiOmitItem> GetIncludeObjects();
        IEnumerable<IUiOmitItem> GetExcludeObjects();
        bool IsEmpty();
    }
}
