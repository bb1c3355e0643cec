// Part of ADCRLib's CTaskInfo (see CTaskInfo.cs): the AD change reporter's settings (027 ADCRTaskInfoMapper),
// under the names 011's later CTaskInfo stores them.
using System.Collections;
using System.Xml.Serialization;

namespace ADCRLib
{
    public partial class CTaskInfo
    {
        [XmlArrayItem(typeof(string))]
        public ArrayList lstAdminAddrs = new ArrayList();

        public bool bCollectSchema;
    }
}
