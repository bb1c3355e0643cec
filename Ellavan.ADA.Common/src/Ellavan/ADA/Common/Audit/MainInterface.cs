/*
 * Defines the data shapes for auditing a domain's controllers, plus a routine that collects
 * per-controller audit results in parallel. AutoAuditSettings holds a domain's name and
 * distinguished name, the credentials passed in, and three flags read from registry-backed integer
 * values at construction. FullCollectionConflictFinder gets controller names from a cached
 * provider and applies an agent filter. It then builds one DomainControllerAuditor per remaining
 * controller and runs each analysis on its own thread inside an impersonation context, returning
 * the DomainControllerAuditData items from those runs. ConflictsConverter maps ServiceRecord lists
 * to EllaVanError lists by status, and the other classes are plain property holders.
 */
namespace Ellavan.ADA.Common.Audit
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Security;
    using Ellavan.ADA.Common.Configurations;
    using Ellavan.ADA.Common.Errors;
    using Ellavan.ADA.Common.Management;
    using Ellavan.ADA.Common.Registry;
    using Ellavan.Common.ActiveDirectory;
    using Ellavan.Common.Services.Impersonation;
    using Ellavan.Auditing.Services.EllavanLogging;
    using Ellavan.ADA.Common.Threading;



    /// <summary>
    /// Per-domain auto-audit options: the constructor resolves the domain DN and reads the
    /// registry-backed flags, while collectSchema and the three AD/GP/EXC enable flags stay false
    /// until a caller sets them.
    /// </summary>
    public class AutoAuditSettings
    {
        protected string domainName;

        protected string domainDN;

        protected bool processRootDomain;

        protected bool adjustRequired;

        protected bool supressConflictWarnings;

        protected bool supressAdjustmentWarnings;

        protected bool collectSchema;

        protected bool adAutoAuditEnabled;

        protected bool gpAutoAuditEnabled;

        protected bool excAutoAuditEnabled;

        protected string userName;

        /// <summary>
        /// Stored as the same SecureString reference the caller passed; this class neither copies
        /// nor disposes it, so its lifetime belongs to the caller.
        /// </summary>
        protected SecureString userPwd;

        public AutoAuditSettings(
            string domainName,
            string user,
            SecureString pwd)
        {
            this.userName = user;
            this.userPwd = pwd;
            this.domainName = domainName;
            // The DN is resolved once here; the DomainName and DomainDN setters are independent,
            // so changing DomainName later does not refresh DomainDN.
            this.domainDN = Singleton<DomainConfiguration>.Instance.GetDomainDN(domainName);

            // adjustRequired is the only flag the constructor forces to true; every other bool
            // keeps its false default unless Initialize or a setter changes it.
            this.adjustRequired = true;

            // Called last, after the identity fields are assigned, and it reads only the
            // registry-backed values for processRootDomain and the two warning flags.
            this.Initialize(domainName);
        }

        public bool CollectSchema
        {
            get
            {
                return this.collectSchema;
            }

            set
            {
                this.collectSchema = value;
            }
        }

        public string DomainName
        {
            get
            {
                return this.domainName;
            }

            set
            {
                this.domainName = value;
            }
        }

        public string DomainDN
        {
            get
            {
                return this.domainDN;
            }

            set
            {
                this.domainDN = value;
            }
        }

        public bool EXCAutoAuditEnabled
        {
            get
            {
                return this.excAutoAuditEnabled;
            }

            set
            {
                this.excAutoAuditEnabled = value;
            }
        }

        public bool ADAutoAuditEnabled
        {
            get
            {
                return this.adAutoAuditEnabled;
            }

            set
            {
                this.adAutoAuditEnabled = value;
            }
        }

        public bool GPAutoAuditEnabled
        {
            get
            {
                return this.gpAutoAuditEnabled;
            }

            set
            {
                this.gpAutoAuditEnabled = value;
            }
        }

        public bool ProcessRootDomain
        {
            get
            {
                return this.processRootDomain;
            }

            set
            {
                this.processRootDomain = value;
            }
        }

        public bool SupressAdjustmentWarnings
        {
            get
            {
                return this.supressAdjustmentWarnings;
            }

            set
            {
                this.supressAdjustmentWarnings = value;
            }
        }

        public bool SupressConflictWarnings
        {
            get
            {
                return this.supressConflictWarnings;
            }

            set
            {
                this.supressConflictWarnings = value;
            }
        }

        public bool AdjustRequired
        {
            get
            {
                return this.adjustRequired;
            }

            set
            {
                this.adjustRequired = value;
            }
        }

        public string UserName
        {
            get
            {
                return this.userName;
            }
        }

        /// <summary>
        /// Read-only, as is UserName: the credentials can be set only through the constructor.
        /// </summary>
        public SecureString UserPwd
        {
            get
            {
                return this.userPwd;
            }
        }

        /// <summary>
        /// Not touched by the constructor, so it reads 0 until a caller assigns it.
        /// </summary>
        private int maxLogSize;
        public int MaxLogSize
        {
            get
            {
                return this.maxLogSize;
            }

            set
            {
                this.maxLogSize = value;
            }
        }

        protected void Initialize(string domainName)
        {
            // Each registry value is an int converted by GetRegistryKeyValue, e.g. a stored 1
            // gives true while 0 gives false.
            this.processRootDomain =
                this.GetRegistryKeyValue(Singleton<RegistryKeysManager>.Instance.ManagementObjectKeys.AutoAuditProcessRootDomain);
            this.supressAdjustmentWarnings =
                this.GetRegistryKeyValue(Singleton<RegistryKeysManager>.Instance.ManagementObjectKeys
                    .AutoAuditSupressAdjustmentWarnings);
            this.supressConflictWarnings =
                this.GetRegistryKeyValue(Singleton<RegistryKeysManager>.Instance.ManagementObjectKeys
                    .AutoAuditSupressConflictWarnings);
        }

        /// <summary>
        /// Any positive value counts as enabled; zero and every negative value mean disabled.
        /// </summary>
        protected bool GetRegistryKeyValue(int value)
        {
            return value > 0;
        }
    }

    /// <summary>
    /// Retention and MaxSize both start at -5 and the two IfNeedSet flags at false; the pairs are
    /// independent, so assigning Retention does not set IfNeedSetRetention.
    /// </summary>
    public class CommonData
    {
        private bool ifNeedSetRetention;
        private bool ifNeedSetMaxSize;
        private int retention = -5;
        private int maxSize = -5;
        public bool IfNeedSetRetention
        {
            get
            {
                return this.ifNeedSetRetention;
            }

            set
            {
                this.ifNeedSetRetention = value;
            }
        }

        public bool IfNeedSetMaxSize
        {
            get
            {
                return this.ifNeedSetMaxSize;
            }

            set
            {
                this.ifNeedSetMaxSize = value;
            }
        }

        public int Retention
        {
            get
            {
                return this.retention;
            }

            set
            {
                this.retention = value;
            }
        }

        public int MaxSize
        {
            get
            {
                return this.maxSize;
            }

            set
            {
                this.maxSize = value;
            }
        }
    }

    public static class ConflictsConverter
    {
        /// <summary>
        /// Produces exactly one error per record, in input order; an empty list yields an empty
        /// result, and a null list throws when the foreach starts.
        /// </summary>
        public static List<EllaVanError> Convert(List<ServiceRecord> records)
        {
            var result = new List<EllaVanError>();
            foreach (ServiceRecord item in records)
            {
                // Every error starts as a Warning carrying the record's message and location, and
                // is raised only when the status check below matches.
                var error = new EllaVanError(ErrorTypes.Warning, item.Message, item.Location);
                // Only Error and Forbidden become ErrorTypes.Error; any other status, including
                // unrecognised ones, stays a Warning.
                if (item.Status == Status.Error || item.Status == Status.Forbidden)
                {
                    error.Type = ErrorTypes.Error;
                }

                result.Add(error);
            }

            return result;
        }
    }

    /// <summary>
    /// Pairs one domain's settings with the per-controller results; both are held by reference and
    /// start null.
    /// </summary>
    public class DomainAuditData
    {
        private IEnumerable<DomainControllerAuditData> domainControllersAuditData;
        private AutoAuditSettings auditSettings;
        public IEnumerable<DomainControllerAuditData> DomainControllersAuditData
        {
            get
            {
                return this.domainControllersAuditData;
            }

            set
            {
                this.domainControllersAuditData = value;
            }
        }

        public AutoAuditSettings AuditSettings
        {
            get
            {
                return this.auditSettings;
            }

            set
            {
                this.auditSettings = value;
            }
        }
    }

    /// <summary>
    /// Per-controller audit outcome: the errors and conflict lists start empty so callers can add
    /// to them at once, but the setters accept null, so code reading them after a set should not
    /// assume non-null.
    /// </summary>
    public class DomainControllerAuditData
    {
        protected string dcName;

        protected string domainName;

        protected PolicyDCTemplateFile chosenPolicyFile;

        protected List<ServiceRecord> errors = new List<ServiceRecord>();

        protected List<AuditConflict> auditConflicts = new List<AuditConflict>();

        /// <summary>
        /// chosenPolicyFile is not set here and stays null until assigned.
        /// </summary>
        public DomainControllerAuditData(string dcName, string domainName)
        {
            this.dcName = dcName;
            this.domainName = domainName;
        }

        public List<AuditConflict> AuditConflicts
        {
            get
            {
                return this.auditConflicts;
            }

            set
            {
                this.auditConflicts = value;
            }
        }

        public List<ServiceRecord> Errors
        {
            get
            {
                return this.errors;
            }

            set
            {
                this.errors = value;
            }
        }

        public PolicyDCTemplateFile ChosenPolicyFile
        {
            get
            {
                return this.chosenPolicyFile;
            }

            set
            {
                this.chosenPolicyFile = value;
            }
        }

        public string DcName
        {
            get
            {
                return this.dcName;
            }

            set
            {
                this.dcName = value;
            }
        }

        public string DomainName
        {
            get
            {
                return this.domainName;
            }

            set
            {
                this.domainName = value;
            }
        }
    }

    /// <summary>
    /// The string fields start as empty strings, not null, while the four data objects start null
    /// until assigned.
    /// </summary>
    public class DomainControllerData
    {
        private bool ifException;
        private string excMessage = string.Empty;
        private string excStackTrace = string.Empty;
        private RegistryData registryValues;
        private PolicyData policyValues;
        private SecLogData seclogValues;
        private ResultsData resultValues;
        private string domainName = string.Empty;
        private string policyId = string.Empty;
        private string domainControllerName = string.Empty;
        public string ExcStackTrace
        {
            get
            {
                return this.excStackTrace;
            }

            set
            {
                this.excStackTrace = value;
            }
        }

        public bool IfException
        {
            get
            {
                return this.ifException;
            }

            set
            {
                this.ifException = value;
            }
        }

        public string ExcMessage
        {
            get
            {
                return this.excMessage;
            }

            set
            {
                this.excMessage = value;
            }
        }

        public string PolicyId
        {
            get
            {
                return this.policyId;
            }

            set
            {
                this.policyId = value;
            }
        }

        public string DomainControllerName
        {
            get
            {
                return this.domainControllerName;
            }

            set
            {
                this.domainControllerName = value;
            }
        }

        public string DomainName
        {
            get
            {
                return this.domainName;
            }

            set
            {
                this.domainName = value;
            }
        }

        public RegistryData RegistryValues
        {
            get
            {
                return this.registryValues;
            }

            set
            {
                this.registryValues = value;
            }
        }

        public PolicyData PolicyValues
        {
            get
            {
                return this.policyValues;
            }

            set
            {
                this.policyValues = value;
            }
        }

        public SecLogData SeclogValues
        {
            get
            {
                return this.seclogValues;
            }

            set
            {
                this.seclogValues = value;
            }
        }

        public ResultsData ResultValues
        {
            get
            {
                return this.resultValues;
            }

            set
            {
                this.resultValues = value;
            }
        }
    }

    /// <summary>
    /// Input handed to each DomainControllerAuditor, with one controller name plus domain values
    /// shared across all controllers of a run.
    /// </summary>
    public class DomainControllerInfo
    {
        private string name;
        private string domainName;
        private string domainDN;
        private ActiveDirectoryDomainMode domainMode;
        public string Name
        {
            get
            {
                return this.name;
            }

            set
            {
                this.name = value;
            }
        }

        public string DomainName
        {
            get
            {
                return this.domainName;
            }

            set
            {
                this.domainName = value;
            }
        }

        public string DomainDN
        {
            get
            {
                return this.domainDN;
            }

            set
            {
                this.domainDN = value;
            }
        }

        public ActiveDirectoryDomainMode DomainMode
        {
            get
            {
                return this.domainMode;
            }

            set
            {
                this.domainMode = value;
            }
        }
    }

    public class FullCollectionConflictFinder
    {
        /// <summary>
        /// Returns one DomainControllerAuditData per controller left after filtering, gathered by
        /// running the auditors concurrently with the given timeout; it throws if no controller
        /// survives filtering.
        /// </summary>
        public static IList<DomainControllerAuditData> FindConflicts(
            bool processLogons,
            string domainName,
            string domainDN,
            string userName,
            string policyGuid, 
            int timeout)
        {
            // A new cached provider instance is created on each call, and the names it returns are
            // the starting set before filtering.
            IReadOnlyCollection<string> domainControllers =
                new DomainControllersProviderCached(true, true).GetDomainControllers(domainName, null, true);
            IFilter<string> filter = AgentIniFilterFactory.GetFilter();
            // The filter comes from AgentIniFilterFactory and is applied to a List copy of the
            // provider's names.
            IReadOnlyCollection<string> collection = FilterProcessor.FilterObjects(domainControllers.ToList(), filter);
        
            // Both null and empty results stop the run here with a plain Exception carrying a UI
            // resource message, before any auditor is built.
            if (collection == null || collection.Count == 0)
            {
                throw new Exception(ADCR_AuditResourcesUI.UnableToFindDomainControllers);
            }

            // Sized to the filtered count, since exactly one work item is added per controller.
            List<Func<DomainControllerAuditData>> list = new List<Func<DomainControllerAuditData>>(collection.Count);

            // The functional level is looked up once for the domain and shared by every
            // DomainControllerInfo below.
            ActiveDirectoryDomainMode domainMode =
                Singleton<DomainLevelHelper>.Instance.GetDomainFunctionalLevelSafe(domainName);
            for (int i = 0; i < collection.Count; i++)
            {
                DomainControllerInfo domainController = new DomainControllerInfo
                {
                    DomainDN = domainDN, 
                    DomainName = domainName, 
                    Name = collection.ElementAt(i), 
                    DomainMode = domainMode
                };
                // Only the AnalyzeDomainController method group is stored, so no analysis runs
                // yet; each delegate is bound to its own auditor instance.
                list.Add(new DomainControllerAuditor(domainController, userName, policyGuid, processLogons).AnalyzeDomainController);
            }

            // Second pass wraps each stored delegate in place. This way every analysis runs on its
            // worker thread under the impersonation context, not on the calling thread.
            for (int i = 0; i < list.Count; i++)
            {
                // Copying to a local is required because the lambda captures variables, not
                // values. Capturing list[i] would make the wrapper call itself once list[i] is
                // overwritten, and capturing i would read its value after the loop ends.
                Func<DomainControllerAuditData> work = list[i];
                list[i] = () =>
                {
                    // The context is opened inside the lambda, so it applies on whichever thread
                    // runs the work, and the using block disposes it even when work throws.
                    using (ImpersonatorSingleton.Instance.ImpersonateContext())
                    {
                        return work();
                    }
                };
            }

            // The wrapped delegates and the timeout are passed together, and the returned list is
            // handed to the caller without further processing.
            return ThreadingManager.RunEachInThread(list, timeout);
        }
    }
}
