// Part of ADCRLib, missing from the tree and written from its callers (090 ECRTaskInfoMapper,
// ProviderConfigFileLib): the settings file a change reporter's engine reads for one managed object.
// 011 Ellavan.ADA.Common.CTaskInfo is a later form of it with other members.
using System.Collections;
using System.Xml.Serialization;

namespace ADCRLib
{
    [XmlRoot("CTaskInfo")]
    public partial class CTaskInfo
    {
        public string strDomainName;
        public string strSmtpServer;
        public int iSmtpPort;
        public string strSmtpFrom;
        public string strSmtpUser;
        public bool bUseAuth;
        public bool bUseSSL;
        public string strStorePath;

        [XmlArrayItem(typeof(string))]
        public ArrayList lstExchangeAdminAddrs = new ArrayList();

        public bool bCollectExchange;

        public bool bSCOMIntegrationECR;

        // The GP change reporter's settings (093 GPCRTaskInfoMapper).
        [XmlArrayItem(typeof(string))]
        public ArrayList lstPolicyAdminAddrs = new ArrayList();

        public bool bUseAgents;

        public bool bCollectGP;

        public bool bSCOMIntegrationGPCR;
    }
}
