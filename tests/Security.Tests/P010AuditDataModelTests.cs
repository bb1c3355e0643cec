using System.Linq;
using Ellavan.ADA.AuditDataModel;
using Xunit;

namespace Security.Tests
{
    public class P010AuditDataModelTests
    {
        [Fact]
        public void PaginatedList_KeepsEveryItemAcrossSavedPages()
        {
            var list = new PaginatedList(2);
            for (int i = 0; i < 7; i++)
            {
                list.Add("item" + i);
            }
            Assert.Equal(7, list.Count);
            Assert.Equal("item1", list[1]);
            Assert.Equal("item6", list[6]);
            list.RemoveAt(2);
            Assert.Equal(new[] { "item0", "item1", "item3", "item4", "item5", "item6" }, list.Cast<string>().ToArray());
        }

        [Fact]
        public void PaginatedList_AddReturnsTheIndexOfTheNewItem()
        {
            var list = new PaginatedList(2);
            list.Add("item0");
            list.Add("item1");

            int index = list.Add("item2");

            Assert.Equal("item2", list[index]);
        }
    }
}
