using System;
using System.Collections.Generic;
using Ellavan.O365.Spa.Sit.Collect.Common;
using Ellavan.O365.Spa.Sit.Snapshot.Adapter.IdGenerator;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.SiteCollection;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Common;
using SnapshotPrincipal = Ellavan.O365.Spa.Sit.Snapshot.Entity.Common.Principal;
using Xunit;

namespace Security.Tests
{
    // The SharePoint Online state-in-time rules 126 holds through its own classes: the snapshot's
    // CSV records, the per-site-collection object path ids, and the mapping of SharePoint's error
    // codes to the request exceptions the collectors catch.
    public class P126SpaSitTests
    {
        [Fact]
        public void SnapshotRecordsComeBackAsWritten()
        {
            // A name and URL with commas and quotes stay one field each.
            var written = new SpoObject(7, "https://contoso.sharepoint.com/sites/a,\"b\"", "Docs, \"old\"", 3, "0d6c2a1e-0000-0000-0000-000000000001", SpoObjectType.ListItemFolder, true);
            var read = SpoObject.ConvertFromCsv(SpoObject.ConvertToCsv(written));
            Assert.Equal(written.Url, read.Url);
            Assert.Equal(written.Name, read.Name);
            Assert.Equal(SpoObjectType.ListItemFolder, read.Type);
            Assert.True(read.HasUniquePermissions);

            // Each id list is packed into one column: the record always has four columns, and an
            // empty list comes back empty.
            var subtree = new ObjectsSubtreeInfo(7, new[] { 1, 2, 30 }, new int[0], new[] { 4 });
            var back = ObjectsSubtreeInfo.ConvertFromCsv(ObjectsSubtreeInfo.ConvertToCsv(subtree));
            Assert.Equal(7, back.RootId);
            Assert.Equal(new[] { 1, 2, 30 }, back.FilesIds);
            Assert.Empty(back.FoldersIds);
            Assert.Equal(new[] { 4 }, back.ListItemIds);

            Assert.Throws<FormatException>(() => SpoObject.ConvertFromCsv("1,url,name"));
        }

        [Fact]
        public void ObjectPathsKeepTheirIdsAndTheRootWebIsZero()
        {
            // As SiteCollectionConsumerAdapter seeds it for each site collection.
            var paths = new ContextIdGenerator<string>(new Dictionary<string, int> { { "/sites/a", 0 } });
            Assert.Equal(0, paths.GenerateId("/sites/a"));
            int list = paths.GenerateId("/sites/a/Lists/Docs");
            Assert.Equal(1, list);
            Assert.Equal(list, paths.GenerateId("/sites/a/Lists/Docs"));
            Assert.Equal(2, paths.GenerateId("/sites/a/Lists/Other"));
        }

        [Fact]
        public void SharePointErrorCodesBecomeTheExceptionsTheCollectorsCatch()
        {
            Assert.Throws<RequestAccessDeniedException>(() => RequestExceptionHelper.ThrowRequestException("m", -2147024891, "denied"));
            Assert.Throws<RequestUnknownErrorException>(() => RequestExceptionHelper.ThrowRequestException("m", -1, "unknown"));
            // The same code with another message is the plain request exception.
            var other = Assert.Throws<RequestException>(() => RequestExceptionHelper.ThrowRequestException("m", -2146232832, "other"));
            Assert.Equal(-2146232832, other.ErrorCode);
        }

        [Fact]
        public void SharePointRequestLimitBecomesTheTooManyResourcesException()
        {
            // SharePoint reports its request limit with the SPException code and this type name;
            // the list and item collectors catch RequestUsesTooManyResourcesException to retry
            // with a lighter request.
            var limit = Assert.Throws<RequestUsesTooManyResourcesException>(() => RequestExceptionHelper.ThrowRequestException("m", -2146232832, "Microsoft.SharePoint.SPRequestLimitExceededException"));
            Assert.Equal(-2146232832, limit.ErrorCode);
        }

        [Fact]
        public void PrincipalRecordComesBackAsWritten()
        {
            // All ten columns ConvertToCsv writes are read back, the last (WellKnownType) too.
            var written = new SnapshotPrincipal(12, "i:0#.f|membership|ann@contoso.com", "Ann, \"A\"", "aad-1",
                "ann@contoso.com", string.Empty, false, true, PrincipalType.AadUser, WellKnownType.None);
            var read = SnapshotPrincipal.ConvertFromCsv(SnapshotPrincipal.ConvertToCsv(written));
            Assert.Equal(written, read);
            Assert.True(read.IsOffice365Group);
            Assert.Equal(PrincipalType.AadUser, read.Type);
        }
    }
}
