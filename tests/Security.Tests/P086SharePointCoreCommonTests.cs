using System;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Ellavan.CommonAPI.Diagnostics;
using Ellavan.DataClassification;
using Ellavan.DataClassification.Interfaces;
using Ellavan.DDC.API;
using Ellavan.DDC.SharePointCoreCommon;
using DataObjectType = Ellavan.DataClassification.DataObjectType;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// 086 (Ellavan.DDC.SharePointCoreCommon) with 075's API reader beneath it: SharePoint sources
    /// read from a loopback classification service, records turned into SharePoint objects, and
    /// the parents of API documents gathered from a site collection's tree.
    /// </summary>
    public class P086SharePointCoreCommonTests
    {
        static SharePointCommonDataDiscoveryTableNamesAccessor Names() => new SharePointCommonDataDiscoveryTableNamesAccessor(
            "o", "r", "c", "s", "mp", "mpi", "p", "pn", "ib", "eb", "dh", "cr", "sr", "rm", "cc", 1, "a", "b", "g", "pl", "op", "t");

        [Fact]
        public void ApiReader_ReadsSharePointSources_WithTheirIdsAndUploadState()
        {
            var l = new TcpListener(IPAddress.Loopback, 0); l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port; l.Stop();
            var http = new HttpListener();
            http.Prefixes.Add($"http://127.0.0.1:{port}/");
            http.Start();
            var id = Guid.NewGuid();
            string asked = null;
            var server = Task.Run(() =>
            {
                for (int i = 0; i < 2; i++)
                {
                    var ctx = http.GetContext();
                    asked = ctx.Request.Url.PathAndQuery;
                    var bytes = Encoding.UTF8.GetBytes("{\"data\":[{\"id\":5,\"name\":\"http://sp/sites/a\",\"typeId\":300,\"objectId\":\"" + id + "\"}]}");
                    ctx.Response.ContentType = "application/json";
                    ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    ctx.Response.Close();
                }
            });
            try
            {
                var names = Names();
                var settings = new DataClassificationApiSettings { ApiConnection = new DataClassificationApiConnection { Host = $"http://127.0.0.1:{port}", UserName = "u", Password = "p" } };
                var reader = new SharePointDataClassificationApiDataReader(null, names, new SharePointApiDcObjectTypesQueryBuilder(), new NullLogWriter(), settings, null);

                var source = (SharePointDataClassificationObject)reader.ReadSources().Single();
                Assert.EndsWith("sources?id=300", asked);
                Assert.Equal(5, source.PageId);
                Assert.Equal("http://sp/sites/a", source.PageUrl);
                Assert.Equal(DataObjectType.Folder, source.Type);
                Assert.Equal(1, source.Index);
                Assert.Equal(id, source.ObjectId);
                Assert.Equal(1, source.IndentLevel);
                Assert.Equal(DataDiscoveryObjectUploadStatus.New, source.UploadStatus);

                names.Update(DataDiscoveryUploadMode.IncrementalUpdate);
                Assert.Equal(DataDiscoveryObjectUploadStatus.IncrementalUpdate, reader.ReadSources().Single().UploadStatus);
                Assert.True(server.Wait(30000));
            }
            finally { http.Close(); }
        }

        [Fact]
        public void RecordConvertor_TrimsSitePaths_AndReadsTheUniqueId()
        {
            var table = new DataTable();
            foreach (var c in new[] { "PageId", "ParentPageId", "SourcePageId", "DataClassificationStatus", "Type" })
                table.Columns.Add(c, typeof(int));
            table.Columns.Add("Url", typeof(string));
            table.Columns.Add("SensitiveCategoriesLastUpdated", typeof(DateTime));
            table.Columns.Add("ObjectGuid", typeof(string));
            var id = Guid.NewGuid();
            table.Rows.Add(1, 0, 1, 0, 300, "/sites/a/AllItems.aspx", DBNull.Value, id.ToString());
            table.Rows.Add(2, 1, 1, 0, 303, "/sites/a/web/Shared Documents/Forms/x.aspx", DBNull.Value, "not a guid");
            table.Rows.Add(3, 2, 1, 0, 301, "/sites/a/web/Shared Documents/doc.docx", DBNull.Value, DBNull.Value);
            var convertor = new SharePointDataRecordConvertor(Names(), new SharePointDcObjectTypesQueryBuilder());

            using (var rows = table.CreateDataReader())
            {
                rows.Read();
                var siteCollection = (SharePointDataClassificationObject)convertor.ConvertTo(null, rows, 0);
                rows.Read();
                var site = (SharePointDataClassificationObject)convertor.ConvertTo(null, rows, 1);
                rows.Read();
                var document = (SharePointDataClassificationObject)convertor.ConvertTo(null, rows, 2);

                Assert.Equal("/sites/a", siteCollection.PageUrl);
                Assert.Equal(id, siteCollection.ObjectId);
                Assert.Equal(DataObjectType.Folder, siteCollection.Type);
                Assert.Equal(1, siteCollection.IndentLevel);
                Assert.Equal("/sites/a/web/Shared Documents/", site.PageUrl);
                Assert.Null(site.ObjectId);
                Assert.Equal(2, site.IndentLevel);
                Assert.Equal("/sites/a/web/Shared Documents/doc.docx", document.PageUrl);
                Assert.Equal(DataObjectType.File, document.Type);
            }
        }

        [Fact]
        public void ParentsCache_GathersEachAncestorOnce_WithTheClassesOfItsDocuments()
        {
            var cache = new SharePointApiDataClassificationParentsCache(new SharePointApiDcObjectTypesQueryBuilder(), null, null, new NullLogWriter());
            Guid siteCollection = Guid.NewGuid(), site = Guid.NewGuid(), list = Guid.NewGuid(), folder = Guid.NewGuid();
            cache.AddParentsTree(new[]
            {
                new SharePointSitParentObject { ObjectGuid = site, ParentGuid = siteCollection, ObjectType = "Site" },
                new SharePointSitParentObject { ObjectGuid = list, ParentGuid = site, ObjectType = "List" },
                new SharePointSitParentObject { ObjectGuid = folder, ParentGuid = list, ObjectType = "Folder" },
            });

            cache.Add(new[]
            {
                new SharePointDataClassificationObject { ObjectId = Guid.NewGuid(), ParentGuid = folder, SourcePageId = 9, Classifications = { 1, 2 } },
                new SharePointDataClassificationObject { ObjectId = Guid.NewGuid(), ParentGuid = list, SourcePageId = 9, Classifications = { 3 } },
                new SharePointDataClassificationObject { ObjectId = Guid.NewGuid(), ParentGuid = Guid.NewGuid(), SourcePageId = 9, Classifications = { 4 } },
            });

            var parents = cache.GetParentsCache().Cast<SharePointDataClassificationObject>().ToDictionary(p => p.ObjectId.Value);
            Assert.Equal(new[] { site, list, folder }.OrderBy(g => g), parents.Keys.OrderBy(g => g));
            Assert.Equal(new[] { 1, 2 }, parents[folder].Classifications.OrderBy(c => c));
            Assert.Equal(new[] { 1, 2, 3 }, parents[site].Classifications.OrderBy(c => c));
            Assert.Equal(6, parents[folder].RawType);
            Assert.Equal(3, parents[list].RawType);
            Assert.Equal(siteCollection, parents[site].ParentGuid);

            cache.Clear();
            Assert.Empty(cache.GetParentsCache());
        }
    }
}
