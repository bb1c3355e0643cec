// Part of Ellavan.IUT.Library, missing from the tree and written from its caller (005
// InactiveUserReportMailer): the settings of one inactive-user tracking task, persisted with
// XmlSerializer as the other change reporters' task files are (ADCRLib.CTaskInfo). It is not
// sessioninterfaces': 137 imports sessioninterfaces and PENLib and names PENLib's CTaskInfo bare.
using System.Collections;
using System.Xml.Serialization;

namespace Ellavan.IUT.Library
{
    [XmlRoot("CTaskInfo")]
    public class CTaskInfo
    {
        /// <summary>The managed object: the audited domain. A sender without '@' gets it appended.</summary>
        public string strDomainName;

        /// <summary>The monitoring plan, put in the reports' subjects (%MP_Name%).</summary>
        public string MPName;

        /// <summary>The folder of the mail report templates.</summary>
        public string templateFolder;

        /// <summary>Send the user list as a CSV attachment instead of an HTML body.</summary>
        public bool IsUseCSV;

        [XmlArrayItem(typeof(string))]
        public ArrayList lstAdminAddrs = new ArrayList();

        public string strSmtpServer;
        public int nSmtpPort = 25;
        public string strSmtpUser;
        public bool bUseAuth;
        public string strUserName;
        public string strUserPassword;
        public bool bUseSSL;
        public bool bUseSSLImplicit;
    }
}
