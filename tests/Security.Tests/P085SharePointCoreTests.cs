using System.Collections.Generic;
using Ellavan.DataClassification;
using Ellavan.DDC.SharePointCore;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// 085 (Ellavan.DDC.SharePointCore): which monitoring plan item a SharePoint object belongs to.
    /// </summary>
    public class P085SharePointCoreTests
    {
        [Fact]
        public void FarmItems_MatchTheirOwnUrlFirst_ThenTheUrlsBelowThem()
        {
            var comparer = new SharePointMonitoringPlanItemEqualityComparerFactory().EqualityComparer("sharepoint_farm");
            var farm = new MonitoringPlanItem { Id = 1, Value = "http://sp" };
            var other = new MonitoringPlanItem { Id = 2, Value = "http://sp2" };
            var siteCollection = new MonitoringPlanItem { Id = 3, Value = "http://SP/sites/a/" };
            var items = new List<MonitoringPlanItem> { other, farm, siteCollection };

            Assert.Same(siteCollection, comparer.MonitoringPlanItem(new DataClassificationObject { PageUrl = "http://sp/sites/a" }, items));
            Assert.Same(farm, comparer.MonitoringPlanItem(new DataClassificationObject { PageUrl = "http://sp/sites/b" }, items));
            Assert.Same(other, comparer.MonitoringPlanItem(new DataClassificationObject { PageUrl = "http://sp2/sites/c" }, items));
            Assert.False(comparer.HasSupportedSource(new DataClassificationObject { PageUrl = "http://sp3/sites/c" }, items));
            Assert.Throws<KeyNotFoundException>(() => new SharePointMonitoringPlanItemEqualityComparerFactory().EqualityComparer("FileShareSD"));
        }
    }
}
