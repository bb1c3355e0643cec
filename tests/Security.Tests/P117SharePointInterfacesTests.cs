using Ellavan.O365.SharePoint.Interfaces.ManagementApi;
using Xunit;

namespace Security.Tests
{
    public class P117SharePointInterfacesTests
    {
        [Fact]
        public void GetOperation_MapsServiceStringAndFallsBackToUnknown()
        {
            Assert.Equal(Operation.SharingSet, new AuditRecord { Operation = "SharingSet" }.GetOperation());
            Assert.Equal(Operation.Unknown, new AuditRecord { Operation = "NotAnOperation" }.GetOperation());
        }
    }
}
