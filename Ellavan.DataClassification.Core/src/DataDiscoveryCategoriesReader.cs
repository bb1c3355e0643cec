/*
 * Fills each given category object with the classification ids that dc_classification_rule holds
 * for its page. ReadCategories materializes the categories and hands their page ids to the base
 * page filter reader. OnRead, given the base reader's transaction, joins those loaded ids with the
 * rule table and adds each row's classification id to the matching object's Classifications.
 * Nothing is returned; the results are written into the objects.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Ellavan.CommonAPI.Interfaces;
using Ellavan.DataClassification.Configuration;

namespace Ellavan.DataClassification.Core
{
    internal class DataDiscoveryCategoriesReader : DataDiscoverySqlPageFilterReader
    {
        /// <summary>
        /// The pages are the ids that the base reader has loaded into #num.
        /// </summary>
        private readonly string QueryFindClassificationsInCategories = @"
SELECT 
        cr.[classification_id]
        ,cr.[page_id]
FROM 
(SELECT num AS [page_id] FROM #num) AS p
INNER JOIN
[dc_classification_rule] AS cr
ON p.[page_id] = cr.[page_id]";

        private IEnumerable<DataClassificationObject> categories;

        public DataDiscoveryCategoriesReader(DataDiscoveryConfiguration configuration, ICancellationSource cancellationSource, SqlConnection connection, ILogWriter logWriter)
            : base(configuration, cancellationSource, connection, logWriter)
        {
        }

        private IEnumerable<DataClassificationObject> Categories
        {
            get => this.categories;
            set => this.categories = value;
        }

        public void ReadCategories(IEnumerable<DataClassificationObject> categories)
        {
            // ToList makes the page id selection and the later dictionary build walk the same
            // objects, whatever kind of sequence was passed in.
            this.Categories = categories.ToList();
            base.Read(this.Categories.Select(scope => scope.PageId));
        }

        protected override void OnRead(SqlTransaction transaction)
        {
            this.FilterClassifications(transaction);
        }

        private void FilterClassifications(SqlTransaction transaction)
        {
            SqlDataReader reader = null;
            var objectsById = this.BuildCategoriesDictionary(this.Categories);
            using (var cmdCreator = new SqlCommandCreator())
            {
                var cmd = cmdCreator.Create(this.Connection, this.QueryFindClassificationsInCategories, this.Configuration.CoreConfiguration.MatchingSettings.SqlCommandTimeout);
                cmd.Transaction = transaction;
                using (reader = cmd.ExecuteReader())
                {
                    while (base.Read(reader))
                    {
                        var classificationId = (int)reader[0];
                        var pageId = (int)reader[1];
                        // Rule rows for pages missing from the dictionary are skipped. Example: a
                        // category with PageId 7 and rows (3, 7) and (5, 7) ends up with
                        // classifications 3 and 5.
                        if (objectsById.ContainsKey(pageId))
                        {
                            objectsById[pageId].Classifications.Add(classificationId);
                        }
                    }
                }
            }
        }

        private Dictionary<int, DataClassificationObject> BuildCategoriesDictionary(IEnumerable<DataClassificationObject> categories)
        {
            // ToDictionary throws ArgumentException when two categories share a PageId.
            return categories.ToDictionary(data => data.PageId, EqualityComparer<int>.Default);
        }
    }
}
