/*
 * Builds SQL text that fills and empties the data object sources table, whose name comes from the
 * injected table-name accessor, inserting one PageId/Url row per DataClassificationObject in a
 * single statement.
 */
using System.Linq;

namespace Ellavan.DataClassification.Core
{
    internal class DataClassificationConfFilterQueryBuilder
    {
        private readonly IDataDiscoveryTableNamesAccessor tableNamesAccessor;

        public DataClassificationConfFilterQueryBuilder(IDataDiscoveryTableNamesAccessor tableNamesAccessor)
        {
            this.tableNamesAccessor = tableNamesAccessor;
        }

        private IDataDiscoveryTableNamesAccessor TableNamesAccessor => tableNamesAccessor;

        private string InsertConfSourcesQueryTemplate => @"INSERT INTO [" + TableNamesAccessor.DataObjectSourcesTableName +
                                                  @"](PageId, Url) VALUES {0}";

        private string DeleteConfSourcesQueryTemplate => @"DELETE FROM [" + TableNamesAccessor.DataObjectSourcesTableName + @"]";

        public string InsertConfSourcesQuery(System.Collections.Generic.IEnumerable<DataClassificationObject> pages)
        {
            // Each page becomes a tuple such as (42, <converted URL>), with the URL passed through
            // SqlUnicodeConvertor, and the tuples are comma-joined into the VALUES list.
            var confSourcesValues = string.Join(@",",
                pages.Select(p => $@"({p.PageId}, " + SqlUnicodeConvertor.ConvertTo(p.PageUrl) + @")").ToArray());
            // With no pages the method returns an empty string instead of an INSERT with an empty
            // VALUES list.
            if (!pages.Any()) return string.Empty;
            return string.Format(InsertConfSourcesQueryTemplate, confSourcesValues);
        }

        public string DeleteConfSourcesQuery()
        {
            return DeleteConfSourcesQueryTemplate;
        }
    }
}
