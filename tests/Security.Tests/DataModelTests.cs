using System;
using System.IO;
using System.Text;
using Ellavan.PELVEVO.Helper;
using Xunit;
using Exo = Ellavan.O365.ExchangeAuditDataModel;
using Aad = Ellavan.O365.AzureAdAuditDataModel;

namespace Security.Tests
{
    public class XmlLicence
    {
        public string Name { get; set; }
        public int UserCount { get; set; }
        public string Notes { get; set; }
    }

    public class DataModelTests
    {
        [Fact]
        public void XmlSerializeController_RoundTripKeepsValuesAndNewLines()
        {
            var xml = XmlSerializeController<XmlLicence>.Save(new XmlLicence { Name = "a", UserCount = 7, Notes = "x\r\ny" });
            Assert.DoesNotContain("xmlns:xsi", xml);
            var back = XmlSerializeController<XmlLicence>.Load(new MemoryStream(Encoding.Unicode.GetBytes(xml)));
            Assert.Equal(7, back.UserCount);
            Assert.Equal("x\r\ny", back.Notes);
        }

        [Fact]
        public void ExchangeSubject_EqualityIgnoresCaseAndNetworkInfo()
        {
            var t = DateTime.UtcNow;
            var a = new Exo.Subject { Initiator = "DOM\\User", OriginatingServer = "SRV", ModificationTime = t };
            var b = new Exo.Subject { Initiator = "dom\\user", OriginatingServer = "srv", ModificationTime = t };
            b.NetworkInfo.Add(new Exo.NetworkInfo { Workstation = "pc1" });
            Assert.True(a.Equals(b));
            Assert.Equal(a.GetHashCode(), b.GetHashCode());
            Assert.True(Exo.Subject.CreateSystemSubject().IsSystem());
            Assert.False(a.IsSystem());
            Assert.False(Exo.NetworkInfo.CreateUnknownNetworkInfo().IsEmpty());
        }

        [Fact]
        public void AzureAdSubject_SystemAndEquality()
        {
            var sys = Aad.Subject.CreateSystemSubject();
            Assert.True(sys.IsSystem());
            var copy = new Aad.Subject();
            sys.CopyTo(copy);
            Assert.True(sys.Equals(copy));
            Assert.True(new Aad.AzureAdValue("v").Equals(new Aad.AzureAdValue("v")));
        }
    }
}
