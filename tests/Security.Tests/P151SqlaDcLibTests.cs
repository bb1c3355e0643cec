using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ellavan.Common.DcLib;
using Ellavan.Common.DcLib.Ixdevo;
using Ellavan.SQLA.DcLib;
using Ellavan.SQLA.DcLib.Core;
using Ellavan.SQLA.DcLib.Services;
using Ellavan.SQLA.DcLib.Utils;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The SQL Server classification library (Ellavan.SQLA.DcLib): the classifier client (DcFactory)
    /// sends table queries to the classifier service, which classifies them and hands each table its
    /// categories back; SimpleClassifier counts a table's categories.
    /// </summary>
    public class P151SqlaDcLibTests
    {
        private sealed class Query : VelleNoSqlDocumentQuery
        {
            public Query(string table) { Table = table; }
            public string Instance => "SQL01";
            public string Database => "Sales";
            public string Schema => "dbo";
            public string Table { get; }
            public int? DatabaseId => 5;
            public int? SchemaId => 1;
            public int? TableId => null;
            public TimeSpan TimeStampRange => TimeSpan.Zero;
            public DateTime TimeStamp => DateTime.UtcNow;
            public ICollection<Taxonomy> Result;
            public void Classify(ICollection<Taxonomy> taxonomyList) { Result = taxonomyList; }
        }

        /// <summary>The classifier behind the service: a table named "Cards" holds card numbers, others nothing.</summary>
        private sealed class TableNameClassifier : IDocumentClassifier<VelleNoSqlDocumentQuery>
        {
            public IAsyncResult BeginClassify(IEnumerable<VelleNoSqlDocumentQuery> docList, AsyncCallback cb, object state)
            {
                foreach (var doc in docList)
                    doc.Classify(doc.Table == "Cards" ? new[] { new Taxonomy("Card numbers", 3) } : new Taxonomy[0]);
                return Task.FromResult(state);
            }
            public void EndClassify(IAsyncResult iar) { }
            public void Abort(IAsyncResult iar) { }
        }

        private sealed class Service : MsSqlDocumentClassifierService
        {
            public object AskedFor;
            protected override IDocumentClassifier<VelleNoSqlDocumentQuery> GetClassifier(object classifierRef)
            {
                AskedFor = classifierRef;
                return new TableNameClassifier();
            }
        }

        [Fact]
        public void ClientAndService_HandEachTableItsOwnCategories()
        {
            var service = new Service();
            var client = DcFactory.CreateClassifier("mo-1", service);
            var queries = new[] { new Query("Orders"), new Query("Cards") };

            client.EndClassify(client.BeginClassify(queries, null, null));

            Assert.Equal("mo-1", service.AskedFor);
            Assert.Empty(queries[0].Result);
            var category = Assert.Single(queries[1].Result);
            Assert.Equal("Card numbers", category.Name);
            Assert.Equal(3, category.BitId);
            Assert.Throws<ArgumentOutOfRangeException>(() => client.EndClassify(Task.FromResult(0)));
        }

        private sealed class History : SimpleClassifier
        {
            public override ICollection<Taxonomy> GetTaxonomies() => new Taxonomy[0];
            public override IList<KeyValuePair<ICollection<Taxonomy>, DateTime>> GetTaxList(string[] names) =>
                new List<KeyValuePair<ICollection<Taxonomy>, DateTime>>
                {
                    new KeyValuePair<ICollection<Taxonomy>, DateTime>(new[] { new Taxonomy("Cards", 3), new Taxonomy("Names", 7) }, DateTime.UtcNow),
                    new KeyValuePair<ICollection<Taxonomy>, DateTime>(new[] { new Taxonomy("Cards", 3) }, DateTime.UtcNow),
                };
        }

        [Fact]
        public void TableStatistics_CountEachCategoryOverAllEntries()
        {
            var stats = new History().GetTableTaxStats("Sales", "dbo", "Orders");

            Assert.Equal(new[] { "3:2", "7:1" }, stats.Select(s => s.TaxonomyId + ":" + s.Count).OrderBy(s => s));
        }

        /// <summary>A classifier that completes at once and calls back with its own result, as an asynchronous one does when it is done.</summary>
        private sealed class CallingBackClassifier : IDocumentClassifier<VelleNoSqlDocumentQuery>
        {
            public IAsyncResult BeginClassify(IEnumerable<VelleNoSqlDocumentQuery> docList, AsyncCallback cb, object state)
            {
                foreach (var doc in docList)
                    doc.Classify(doc.Table == "Cards" ? new[] { new Taxonomy("Card numbers", 3) } : new Taxonomy[0]);
                var result = Task.FromResult(state);
                cb?.Invoke(result);
                return result;
            }
            public void EndClassify(IAsyncResult iar) { }
            public void Abort(IAsyncResult iar) { }
        }

        private sealed class CallingBackService : MsSqlDocumentClassifierService
        {
            protected override IDocumentClassifier<VelleNoSqlDocumentQuery> GetClassifier(object classifierRef) => new CallingBackClassifier();
        }

        [Fact]
        public void ClientAndService_EndTheClassificationFromTheCompletionCallback()
        {
            var client = DcFactory.CreateClassifier("mo-1", new CallingBackService());
            var queries = new[] { new Query("Orders"), new Query("Cards") };
            Exception error = null;

            client.BeginClassify(queries, iar => { try { client.EndClassify(iar); } catch (Exception e) { error = e; } }, null);

            Assert.Null(error);
            Assert.Empty(queries[0].Result);
            Assert.Equal("Card numbers", Assert.Single(queries[1].Result).Name);
        }
    }
}
