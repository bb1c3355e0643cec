// Written from its callers (MsGraphSubscribedSku; 102's SkuConverter): the prepaid units of a SKU.
using System.Runtime.Serialization;

namespace Ellavan.Common.MicrosoftGraph
{
    [DataContract]
    public class MsGraphLicenseUnitsDetail
    {
        [DataMember(Name = "enabled")]
        public int? Enabled { get; set; }

        [DataMember(Name = "suspended")]
        public int? Suspended { get; set; }

        [DataMember(Name = "warning")]
        public int? Warning { get; set; }
    }
}
