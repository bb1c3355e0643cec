/*
 * Resolves the folder layout of one domain's storage area. The base directory holds local
 * databases, audit archives, temporary files and logon events. Most other folders are computed
 * under a settings path built from the short-term archive path, the domain name and the domain
 * identifier. Archive and database helpers are created on first use and cached, while path
 * properties are recomputed on every read. Only the four-argument constructor sets the values the
 * settings path needs.
 */
using System;
using System.IO;
using System.Security;

using Ellavan.ADA.Common.Repository.DatabaseInfoComposer;
using Ellavan.Auditing.Services.TempFile;
using Ellavan.Common.Services.Impersonation;
using Ellavan.ADA.Common.Registry;
using Ellavan.ADA.Common.Resources;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;


namespace Ellavan.ADA.Common.Repository
{
    /// <summary>
    /// Represents an access to a repository - a location used to store data for future usage.
    /// </summary>
    public class Repository
    {
        /// <summary>
        /// domainId, domainName and commonRepositoryPath are assigned only by the four-argument
        /// constructor; with the one-argument constructor they keep their defaults.
        /// </summary>
        private readonly Guid domainId;
        /// <summary>
        /// This field and the three archive fields below start null and are filled by their
        /// properties on first read, after which the same instance is returned.
        /// </summary>
        private LocalDatabases localDatabases;

        private ActiveDirectoryAuditArchive activeDirectoryArchive;
        private GroupPolicyAuditArchive groupPolicyArchive;
        private ExchangeAuditArchive exchangeArchive;

        private readonly string commonRepositoryPath;
        private TempRepositoryManager tempDirectory;
        private readonly string baseDirectoryPath;
        /// <summary>
        /// Set from the parent of the repository path, then replaced when the four-argument
        /// constructor body runs after the chained one.
        /// </summary>
        private readonly CommonRepository commonToAllSirectories;
        private readonly string domainName;
        
        public Repository(string repositoryPath)
        {
            baseDirectoryPath = repositoryPath;

            // Directory.GetParent returns null for a root path, so passing a drive root makes the
            // next line throw.
            var parentDirectory = Directory.GetParent(repositoryPath);
            commonToAllSirectories = new CommonRepository(parentDirectory.FullName);
        }


        /// <summary>
        /// The chained constructor runs first and sets the base directory and a CommonRepository
        /// rooted at the parent folder; this body then replaces Common with one rooted at
        /// commonRepositoryPath, which may differ from that parent.
        /// </summary>
        public Repository(string repositoryPath, string commonRepositoryPath, string domainName, Guid domainId) : this(repositoryPath)
        {
            this.commonRepositoryPath = commonRepositoryPath;
            this.domainName = domainName;
            this.domainId = domainId;
            this.commonToAllSirectories = new CommonRepository(commonRepositoryPath);
        }


        /// <summary>
        /// Returns the path passed as commonRepositoryPath, which is also the root from which the
        /// settings path is built.
        /// </summary>
        public string ShortTermArchivePath
        {
            get { return this.commonRepositoryPath; }
        }

        public LocalDatabases LocalDatabases
        {
            get 
            {
                if (localDatabases == null)
                    localDatabases = new LocalDatabases(this.BaseDirectory);

                return localDatabases;
            }
        }

        public TempRepositoryManager TempDirectory
        {
            get
            {
                if (tempDirectory == null)
                    tempDirectory = new TempRepositoryManager(this.BaseDirectory, domainId.ToString(), true);
                return tempDirectory;
            }
        }

        public string BaseDirectory
        {
            get { return this.baseDirectoryPath; }
        }

        public CommonRepository Common
        {
            get { return this.commonToAllSirectories; }
        }

        public ActiveDirectoryAuditArchive ActiveDirectoryAuditArchive
        {
            get
            {
                if (activeDirectoryArchive == null)
                    activeDirectoryArchive = new ActiveDirectoryAuditArchive(this.BaseDirectory);
                return activeDirectoryArchive;
            }
        }

        public GroupPolicyAuditArchive GroupPolicyAuditArchive
        {
            get
            {
                if (groupPolicyArchive == null)
                    groupPolicyArchive = new GroupPolicyAuditArchive(this.BaseDirectory);
                return groupPolicyArchive;
            }
        }

        public ExchangeAuditArchive ExchangeAuditArchive
        {
            get
            {
                if (exchangeArchive == null)
                    exchangeArchive = new ExchangeAuditArchive(this.BaseDirectory);
                return exchangeArchive;
            }
        }

        public string SettingsDirectory 
        {
            get
            {
                // Recomputed on each read from the settings path, so nothing here is cached.
                return CommonDirectoryMethods.GetDirectoryName(ConstructSettingsDirectoryInsideMainRepository(), UntranslatableRes.CommonSettingsDirectoryName);
            }
        }

        public string LogonEventsDirectory
        {
            // Unlike most directory properties, this one is rooted at BaseDirectory rather than at
            // the settings path.
            get { return CommonDirectoryMethods.GetDirectoryName(BaseDirectory, UntranslatableRes.LogonEventsDirectoryName); }
        }

        private string ConstructSettingsDirectoryInsideMainRepository()
        {
            // RepositoryHelper builds the settings path from the short-term archive path, domain
            // name and domain identifier; every settings-based directory below starts from its
            // result.
            return RepositoryHelper.ConstructSettingsPath(ShortTermArchivePath, domainName, domainId);
        }

        public string ServiceRecordsDirectory
        {
            get
            {
                return CommonDirectoryMethods.GetDirectoryName(ConstructSettingsDirectoryInsideMainRepository(), UntranslatableRes.ServiceRecordsDirectory);
            }
        }

        public string RealTimeDirectory
        {
            get
            {
                return CommonDirectoryMethods.GetDirectoryName(ConstructSettingsDirectoryInsideMainRepository(), UntranslatableRes.RealTimeDirectoryName);
            }
        }

        public string BackwardPocketDirectory
        {
            get
            {
                // Nested two levels deep: the settings path, then the real-time folder, then this
                // folder name.
                return CommonDirectoryMethods.GetDirectoryName(RealTimeDirectory, UntranslatableRes.BackwardPocketDirectory);
            }
        }

        public string GpSummaryDumpsDirectory
        {
            get 
            {
                return CommonDirectoryMethods.GetDirectoryName(ConstructSettingsDirectoryInsideMainRepository(), UntranslatableRes.GpSummaryDumpsDirectory);
            }
        }

        public string NativeChangesDirectory
        {
            get
            {
                return CommonDirectoryMethods.GetDirectoryName(ConstructSettingsDirectoryInsideMainRepository(), UntranslatableRes.NativeChangesDirectoryName);
            }
        }

        public string AdSummaryDumpsDirectory
        {
            get
            {
                return CommonDirectoryMethods.GetDirectoryName(ConstructSettingsDirectoryInsideMainRepository(), UntranslatableRes.AdSummaryDumpsDirectory);
            }
        }

        public string SitService
        {
            get
            {
                return CommonDirectoryMethods.GetDirectoryName(ConstructSettingsDirectoryInsideMainRepository(), UntranslatableRes.FolderSitService);
            }
        }

        public string DataRiskAssessment
        {
            get
            {
                return CommonDirectoryMethods.GetDirectoryName(ConstructSettingsDirectoryInsideMainRepository(), UntranslatableRes.FolderDataRiskAssessment);
            }
        }

        public string AdSummaryBackwardDumpsDirectory
        {
            get
            {
                // Nested under AdSummaryDumpsDirectory rather than directly under the settings
                // path.
                return CommonDirectoryMethods.GetDirectoryName(AdSummaryDumpsDirectory, UntranslatableRes.BackwardDumps);
            }
        }

        public string ExchSummaryDumpsDirectory
        {
            get
            {
                return CommonDirectoryMethods.GetDirectoryName(ConstructSettingsDirectoryInsideMainRepository(), UntranslatableRes.ExchSummaryDumpsDirectory);
            }
        }

        public string RealTimeChangesDirectory
        {
            get
            {
                // Also nested under RealTimeDirectory, alongside BackwardPocketDirectory.
                return CommonDirectoryMethods.GetDirectoryName(RealTimeDirectory, UntranslatableRes.RealTimeChangesDirectoryName);
            }
        }

        public string AuditArchiveDirectory
        {
            get
            {
                return CommonDirectoryMethods.GetDirectoryName(ConstructSettingsDirectoryInsideMainRepository(), UntranslatableRes.AuditArchiveDirectoryName);
            }
        }

        public string ChangesDumpsDirectory
        {
            get
            {
                return CommonDirectoryMethods.GetDirectoryName(ConstructSettingsDirectoryInsideMainRepository(), UntranslatableRes.ChangesDumpsDirectoryName);
            }
        }

        public string ReportDumpsDirectory
        {
            get
            {
                return CommonDirectoryMethods.GetDirectoryName(ConstructSettingsDirectoryInsideMainRepository(), UntranslatableRes.ReportDumpsDirectoryName);
            }
        }
    
    }
}
