// The other half of GpObjectTableParser, written from its caller (Parse): which tables hold nothing
// to parse.
using System.Linq;

namespace Ellavan.ADA.GroupPolicy.ObjectParsing
{
    internal static partial class GpObjectTableParser
    {
        /// <summary>
        /// A table without rows, or whose row values (after each row's header) are all the report's
        /// empty-table marks (GpParserNames.EmptyTableValues), is empty.
        /// </summary>
        private static bool EmptyTable(GroupPolicyTableInfo gpTable)
        {
            var emptyValues = GpParserNames.CreateDefault().EmptyTableValues;
            return gpTable.GpSettings1.All(setting => setting.Values.Skip(1).All(value => string.IsNullOrEmpty(value) || emptyValues.Contains(value.Trim())));
        }
    }
}
