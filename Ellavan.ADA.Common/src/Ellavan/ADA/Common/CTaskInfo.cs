/*
 * Holds one auditing task's settings in an XML-serializable object. These cover SMTP notification
 * options, per-area collection and auto-audit flags, and three public lists of admin addresses. It
 * also builds and caches repositories and collector configurations on first access. The
 * constructor fills defaults from the machine's DNS domain and the current user. The repositories
 * are created from SavePath, DomainName and ScopeItemId as they stand at first read, so those
 * should be set beforehand. ToString writes every setting as an indented key={value} line through
 * Append, and reading the lazy properties there creates them.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Net.NetworkInformation;
using System.Xml.Serialization;
using Ellavan.ADA.Common.EllavanLists;
using Ellavan.ADA.Common.Repository;
using System.Security.Cryptography;
using Ellavan.ADA.Common.Tracing;
namespace Ellavan.ADA.Common
{
    #region Class CTaskInfo

    /// <summary>
    /// Stored XML uses each XmlElement's ElementName, such as bUseAuth for SmtpAuthentication.
    /// Renaming a property leaves the format unchanged, but changing an ElementName does not.
    /// </summary>
    [XmlRootAttribute("CTaskInfo")]
    [Serializable]
    public class CTaskInfo
    {
        #region Variable declarations

        /// <summary>
        /// Cached result of the Repository getter; null means not built yet, or dropped by the
        /// SavePath setter.
        /// </summary>
        private Repository.Repository repository = null;
        /// <summary>
        /// May legitimately stay null after creation when the domain is the forest root.
        /// </summary>
        private Repository.Repository rootDomainRepository = null;
        private LongTermStorageRepository ltsRepository = null;
        private string _strSavePath;
        private string _strUserPassword;
        /// <summary>
        /// Marks that creation of rootDomainRepository was attempted, because a null check alone
        /// could not tell "not tried" from "tried and got null".
        /// </summary>
        private bool rootDomainCreated = false;

        /// <summary>
        /// Each of these three backs its own lazily created configuration; all three are built
        /// around this same task object.
        /// </summary>
        private CollectorConfiguration activeDirectoryConfiguration = null;
        private CollectorConfiguration groupPolicyConfiguration = null;
        private CollectorConfiguration exchangeConfiguration = null;

        /// <summary>
        /// Public fields are serialized by XmlSerializer under their field names, just like the
        /// attributed properties.
        /// </summary>
        public ArrayList lstAdminAddrs = new ArrayList();

        public ArrayList lstPolicyAdminAddrs = new ArrayList();

        public ArrayList lstExchangeAdminAddrs = new ArrayList();

        /// <summary>
        /// Readonly, so LongTermStorageRepository always reads the same settings object; callers
        /// change its members rather than replacing it.
        /// </summary>
        private readonly LongTermStorageSettings longTermStorageSettings = new LongTermStorageSettings();

        /// <summary>
        /// Computed from the product code each time an instance is constructed; XmlIgnore keeps it
        /// out of stored files, so a deserialized object gets the current value.
        /// </summary>
        [XmlIgnore()]
        public bool mbFullVersion = AD_Utils.IsFullVersion(FileFolderOperations.GetProviderProductCode());

        bool bUseAuth;
        bool bUseSsl;
        bool bUseSslImplicit;
        string strUserName;
        bool bCollectGP;
        bool bCollectExchange;
        string strDomainName;
        Guid objScopeItemId;
        Guid objContainerId;
        string strContainerName;
        bool collectSchema;
        bool enableADAutoAudit;
        bool enableEXCAutoAudit;
        bool enableGPAutoAudit;
        bool _enableLogonSessionStorage;
        bool enableMembershipDataCollection;

        string strSmtpServer;
        int nSmtpPort;
        string strSmtpUser;
        
        bool bUseAgents;

        #endregion

        #region Public Properties (To store)

        [XmlElement(ElementName = "bUseAuth")]
        public
        bool SmtpAuthentication
        {
            get { return bUseAuth; }
            set { this.bUseAuth = value; }
        }

        [XmlElement(ElementName = "bUseSSL")]
        public
        bool Ssl
        {
            get { return bUseSsl; }
            set { this.bUseSsl = value; }
        }

        [XmlElement(ElementName = "bUseSSLImplicit")]
        public
        bool ImplicitSsl
        {
            get { return bUseSslImplicit; }
            set { this.bUseSslImplicit = value; }
        }

        [XmlElement(ElementName = "strUserName")]
        public
        string UserName
        {
            get { return strUserName; }
            set { this.strUserName = value; }
        }

        [XmlElement(ElementName = "bCollectGP")]
        public
        bool GroupPolicyAuditing
        {
            get { return bCollectGP; }
            set { this.bCollectGP = value; }
        }

        [XmlElement(ElementName = "bCollectExchange")]
        public
        bool ExchangeAuditing
        {
            get { return bCollectExchange; }
            set { this.bCollectExchange = value; }
        }

        [XmlElement(ElementName = "strDomainName")]
        public
        string DomainName
        {
            get { return strDomainName; }
            set { strDomainName = value; }
        }


        /// <summary>
        /// Built on first read; only the SavePath setter clears the cache. Changing DomainName or
        /// ScopeItemId after the first read keeps the earlier repository.
        /// </summary>
        [XmlIgnore()]
        public
        Repository.Repository Repository
        {
            get
            {
                if (repository == null)
                {
                    repository = RepositoryFactory.CreateRepository(SavePath, DomainName, ScopeItemId);
                }
                return repository;
            }
        }

        [XmlIgnore()]
        public
        Repository.Repository RootDomainRepository
        {
            get
            {
                if (!rootDomainCreated)
                {
                    // The flag is set before the call, so later reads never retry creation, even
                    // if the call threw. SavePath changes do not reset it.
                    rootDomainCreated = true;
                    rootDomainRepository = CreateRootDomainRepository(SavePath, DomainName, ScopeItemId);
                }

                return rootDomainRepository;
            }
        }

        private static Repository.Repository CreateRootDomainRepository(string savePath, string domainName, Guid scopeItemId)
        {
            Repository.Repository rootDomainRepo = null;
            // For the forest root domain this returns null. Otherwise it opens a repository under
            // the same save path and scope item, keyed by the root domain name.
            if (!DomainConfiguration.Instance.IsForestRootDomain(domainName))
            {
                rootDomainRepo = RepositoryFactory.CreateRepository(savePath,
                                    ADChangeSecure.GetRootDomainCName(domainName), scopeItemId);
            }

            return rootDomainRepo;
        }

        public Repository.LongTermStorageRepository LongTermStorageRepository
        {
            get
            {
                if (this.ltsRepository == null)
                {
                    // The path nests ADAConstants.AdaData and then DomainName under the settings
                    // path. For example, settings path D:\LTS and domain corp.local give
                    // D:\LTS\<AdaData>\corp.local. The result is cached, so later settings changes
                    // do not affect it.
                    ltsRepository = LongTermStorageRepository.Create(Path.Combine(LongTermStorageSettings.Path, Path.Combine(ADAConstants.AdaData, DomainName)), LongTermStorageSettings.UserName, LongTermStorageSettings.Password, LongTermStorageSettings.UseCustomCredentials);
                }

                return ltsRepository;
            }
        }

        public LongTermStorageSettings LongTermStorageSettings
        {
            get { return longTermStorageSettings; }
        }

        /// <summary>
        /// XmlIgnore means this value, along with ContainerId and ContainerName, is not restored
        /// from XML and must be assigned again before Repository is first read.
        /// </summary>
        [XmlIgnore()]
        public Guid ScopeItemId
        {
            get { return objScopeItemId; }
            set { objScopeItemId = value; }
        }

        [XmlIgnore()]
        public Guid ContainerId
        {
            get { return objContainerId; }
            set { objContainerId = value; }
        }

        [XmlIgnore()]
        public string ContainerName
        {
            get { return strContainerName; }
            set { strContainerName = value; }
        }
        [XmlElement(ElementName = "strSavePath")]
        public
        string SavePath
        {
            get { return _strSavePath; }
            set 
            { 
                // Clearing the cache makes the next Repository read build a new repository for the
                // new path.
                _strSavePath = value;
                repository = null;
            }
        }

        [XmlElement(ElementName = "bCollectSchema")]
        public
        bool CollectSchema
        {
            get { return collectSchema; }
            set { this.collectSchema = value; }
        }

        /// <summary>
        /// Without an XmlElement attribute, XmlSerializer names this element after the property
        /// itself; the same holds for the other auto-audit and storage flags below.
        /// </summary>
        public
        bool ADAutoAuditEnabled
        {
            get { return enableADAutoAudit; }
            set { enableADAutoAudit = value; }
        }

        public
        bool EXCAutoAuditEnabled
        {
            get { return enableEXCAutoAudit; }
            set { enableEXCAutoAudit = value; }
        }

        public
        bool GPAutoAuditEnabled
        {
            get { return enableGPAutoAudit; }
            set { enableGPAutoAudit = value; }
        }

        public
        bool LogonSessionStorageEnabled
        {
            get { return _enableLogonSessionStorage; }
            set { _enableLogonSessionStorage = value; }
        }

        public
        bool MembershipDataCollectionEnabled
        {
            get { return enableMembershipDataCollection; }
            set { enableMembershipDataCollection = value; }
        }

        [XmlIgnore()]
        public
        bool EXCAutoAuditEnabledForProvider
        {
            get
            {
                // Both flags must be true. For example, EXCAutoAuditEnabled true with
                // ExchangeAuditing false yields false.
                return EXCAutoAuditEnabled && ExchangeAuditing;
            }
        }

        [XmlIgnore()]
        public
        bool GPAutoAuditEnabledForProvider
        {
            get
            {
                return GPAutoAuditEnabled && GroupPolicyAuditing;
            }
        }

        [XmlElement(ElementName = "strSmtpServer")]
        public
        string SmtpServer
        {
            get { return strSmtpServer; }
            set { strSmtpServer = value; }
        }

        /// <summary>
        /// Defaults to 25 in the constructor.
        /// </summary>
        [XmlElement(ElementName = "nSmtpPort")]
        public
        int PortNumber
        {
            get { return nSmtpPort; }
            set { this.nSmtpPort = value; }
        }

        [XmlElement(ElementName = "strSmtpUser")]
        public
        string SenderAddress
        {
            get { return strSmtpUser; }
            set { this.strSmtpUser = value; }
        }

        [XmlElement(ElementName = "bUseAgents")]
        public
        bool UseAgents
        {
            get { return bUseAgents; }
            set { this.bUseAgents = value; }
        }

        /// <summary>
        /// The getter returns the same instance on every call after the first.
        /// </summary>
        [XmlIgnore()]
        public
        IAuditSystemConfiguration ActiveDirectoryConfiguration
        {
            get
            {
                if (activeDirectoryConfiguration == null)
                {
                    activeDirectoryConfiguration = new CollectorConfiguration(this);
                }
                return activeDirectoryConfiguration;
            }
        }

        [XmlIgnore()]
        public
        IAuditSystemConfiguration GroupPolicyConfiguration
        {
            get
            {
                if (groupPolicyConfiguration == null)
                {
                    groupPolicyConfiguration = new CollectorConfiguration(this);
                }
                return groupPolicyConfiguration;
            }
        }

        [XmlIgnore()]
        public
        IAuditSystemConfiguration ExchangeConfiguration
        {
            get
            {
                if (exchangeConfiguration == null)
                {
                    exchangeConfiguration = new CollectorConfiguration(this);
                }
                return exchangeConfiguration;
            }
        }

        /// <summary>
        /// Readonly and created with the object, so DataProcessingAccount never returns null; only
        /// its members change.
        /// </summary>
        readonly AccountCredentials dataProcessingAccount = new AccountCredentials();
        public
        AccountCredentials DataProcessingAccount
        {
            get
            {
              return dataProcessingAccount;
            }
        }

        #endregion

        #region Class Constructors

        /// <summary>
        /// XmlSerializer calls this parameterless constructor before assigning stored elements, so
        /// these defaults remain for any element missing from the file.
        /// </summary>
        public CTaskInfo()
        {
            this.lstAdminAddrs = new ArrayList();
            this.lstPolicyAdminAddrs = new ArrayList();
            this.lstExchangeAdminAddrs = new ArrayList();

            nSmtpPort = 25;
            bUseAgents = false;

            // The ?? operator falls back to IPGlobalProperties only when the variable is absent,
            // not when it is set to an empty string.
            strDomainName = Environment.GetEnvironmentVariable("USERDNSDOMAIN") ?? IPGlobalProperties.GetIPGlobalProperties().DomainName;
            if (!string.IsNullOrEmpty(strDomainName))
            {
                strDomainName = strDomainName.ToLower();
            }
            // The SMTP server defaults to the domain name itself.
            strSmtpServer = strDomainName;

            if (!string.IsNullOrEmpty(strDomainName))
            {
                strSmtpUser = Environment.UserName + "@" + strDomainName;
            }
            else
            {
                // With no domain known, a fixed placeholder address is used.
                strSmtpUser = "user@domain";
            }

            // The variable is read again without lowercasing or the IPGlobalProperties fallback.
            // If it is unset, strUserName stays null even when a domain was found above.
            string logonServer = Environment.GetEnvironmentVariable("USERDNSDOMAIN");
            if (!string.IsNullOrEmpty(logonServer))
            {
                // The first DNS label serves as the domain prefix. For example, CORP.LOCAL with
                // user admin gives CORP\admin.
                logonServer = logonServer.Split('.')[0];

                if (!string.IsNullOrEmpty(logonServer))
                {
                    this.strUserName = logonServer + @"\" + Environment.UserName;
                }
            }
        }

        #endregion

        /// <summary>
        /// Reading Repository and the three configuration properties here creates them if needed,
        /// so tracing can call RepositoryFactory. Of DataProcessingAccount, only the user name is
        /// printed.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder(1024);

            Append(sb, "lstAdminAddrs", lstAdminAddrs);
            Append(sb, "lstPolicyAdminAddrs", lstPolicyAdminAddrs);
            Append(sb, "lstExchangeAdminAddrs", lstExchangeAdminAddrs);
            Append(sb, "mbFullVersion", mbFullVersion);
            Append(sb, "bUseAuth", SmtpAuthentication); 
            Append(sb, "bUseSSL", Ssl);
            Append(sb, "bUseSSLImplicit", ImplicitSsl);
            Append(sb, "strUserName", UserName); 
            Append(sb, "bCollectGP", GroupPolicyAuditing);
            Append(sb, "bCollectExchange", ExchangeAuditing);
            Append(sb, "strDomainName", DomainName);
            Append(sb, "Repository", Repository); 
            Append(sb, "ScopeItemId", ScopeItemId);
            Append(sb, "ContainerId", ContainerId);
            Append(sb, "ContainerName", ContainerName);
            Append(sb, "SavePath", SavePath);
            Append(sb, "bCollectSchema", CollectSchema);
            Append(sb, "ADAutoAuditEnabled", ADAutoAuditEnabled);
            Append(sb, "EXCAutoAuditEnabled", EXCAutoAuditEnabled);
            Append(sb, "GPAutoAuditEnabled", GPAutoAuditEnabled);
            Append(sb, "LogonSessionStorageEnabled", LogonSessionStorageEnabled);
            Append(sb, "MembershipDataCollectionEnabled", MembershipDataCollectionEnabled);
            Append(sb, "strSmtpServer", SmtpServer);
            Append(sb, "nSmtpPort", PortNumber);
            Append(sb, "strSmtpUser", SenderAddress);
            Append(sb, "bUseAgents", UseAgents);
            Append(sb, "ActiveDirectoryConfiguration", ActiveDirectoryConfiguration);
            Append(sb, "GroupPolicyConfiguration", GroupPolicyConfiguration);
            Append(sb, "ExchangeConfiguration", ExchangeConfiguration);
            Append(sb, "DataProcessingAccount", DataProcessingAccount == null ? null : DataProcessingAccount.UserName);
           
            return sb.ToString();
        }

        /// <summary>
        /// Each entry becomes a line with a two-space indent, such as "  nSmtpPort={25}". The value
        /// is rendered through ClassTraceHelper.SafeObj2Str, and a newline is added.
        /// </summary>
        private static void Append(StringBuilder sb, string key, object value)
        {
            string name = key;
            name += "={";
            name += ClassTraceHelper.SafeObj2Str(value);
            name += "}";
            sb.Append("  " + name + Environment.NewLine); 
        }
    }

    #endregion
}
