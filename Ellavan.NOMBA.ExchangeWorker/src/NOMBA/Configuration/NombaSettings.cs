/*
 * Holds the common, scope and audit-system settings groups, which the constructor creates empty
 * and ConfigurationHelper fills in place. The setters are private, so callers fill the existing
 * objects rather than replacing them. The class also derives two values: the audit system path,
 * from a repository on the short-term archive path, and a lazily loaded list of omitted change
 * types read from a text file next to the assembly.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using EllaVanLib;
using EllaVanLib.NOMBA;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using NOMBA.Audit;
using NOMBA.Repository;

namespace NOMBA.Configuration
{
    class NombaSettings
    {
        private CommonSettings _commonSettings;
        private ScopeCommonSettings _scopeSettings;
        private NombaAuditSystemSettings _auditSystemSettings;

        private List<ChangeType> _omitedEvents = null;

        /// <summary>
        /// All three groups are created non-null so the updaters can write into them directly.
        /// </summary>
        public NombaSettings()
        {
            _commonSettings = new CommonSettings();
            _scopeSettings = new ScopeCommonSettings();
            _auditSystemSettings = new NombaAuditSystemSettings();
        }


        public CommonSettings CommonSettings
        {
            get { return _commonSettings; }
            private set { _commonSettings = value; }
        }

        public ScopeCommonSettings ScopeSettings
        {
            get { return _scopeSettings; }
            private set { _scopeSettings = value; }
        }

        public NombaAuditSystemSettings AuditSystemSettings
        {
            get { return _auditSystemSettings; }
            private set { _auditSystemSettings = value; }
        }

        public bool IsFullVersion
        {
            get
            {
                return true;
            }
        }

            public static int ProductId
            {
                get
                {
                    return 52;
            }
          
       }

        /// <summary>
        /// Builds a new NombaRepository on every get. The path is only meaningful after
        /// CommonSettings has been filled, since otherwise ShortTermArchivePath comes from a fresh
        /// CommonSettings.
        /// </summary>
        public string AuditSystemPath
        {
            get
            {
                NombaRepository repository;
                repository = new NombaRepository(CommonSettings.AuditArchive.ShortTermArchivePath);
                string pathSystem = repository.GetAuditSystemPath();
                return pathSystem;
            }
        }


       
         /// <summary>
         /// Loaded on first access and cached in _omitedEvents for later gets.
         /// </summary>
         public List<ChangeType> OmitedEvents
        {
            get
            {
                if (_omitedEvents == null)
                {
                    // IgnoringOperations.txt is looked up in the directory of the executing
                    // assembly, not the current working directory.
                    string path = Path.Combine(
                        Path.GetDirectoryName(
                            Assembly.GetExecutingAssembly()
                            .Location),
                        "IgnoringOperations.txt");
                    // Each line goes through a case-sensitive Enum.Parse. A line that names no
                    // ChangeType member throws ArgumentException before the assignment, so
                    // _omitedEvents stays null and the next get tries the file again.
                    _omitedEvents = AD_Utils.LoadTxtToList(path).ConvertAll(s => (ChangeType) 
																		System.Enum.Parse(
                                                                        typeof (ChangeType),
                                                                        s));
                }
                return _omitedEvents;
            }
        }
    }
}
