/*
 * Connects one change-reporting provider to its host: it exposes names, icons, UI types and wizard
 * pages, and it keeps one scheduled task per managed object in step with that object's stored
 * configuration. A task update finds the task by a name built from the managed object name and
 * sets its enabled flag, engine path, command line and account before saving it. Session work
 * needs an order of calls: InitializeSessionProvider prunes expired session records on disk, then
 * creates and stores the session object that DeleteSession later uses. The managed-object
 * descriptor list is static, so every instance shares it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;
using EllaVan.ChangeReporterConfigurator;
using EllaVan.ChangeReporterProviderInterfaces;
using EllaVanLib.TaskScheduler;
using EllaVanLib.WizardFramework;
using EllaVan.VMI3ChangeReporterProvider.Resources;
using sessioninterfaces;
using System.IO;
// The quick report page: the empty one of the providers that have none of their own.
using QuickReportUserControl = ADCRLib.QuickReportUserControl;

namespace EllaVan.VMI3ChangeReporterProvider
{
    struct VisibleState
    {
        public static bool Hide = false;
        public static bool Show = true;
    };

    /// <summary>
    /// The protected overrides below give the scheduling base class the task name and engine paths,
    /// and UpdateScheduleTask layers this provider's own task settings over the base update.
    /// </summary>
    public class ChangeReporterProvider :
        ProviderScheduleTaskController<ScheduleTaskCommandLineCreator>, IChangeReporterProvider, IChangeReporterProviderType, IChangeReporterProviderInterfaces, sessioninterfaces.IChangeReporterProviderLicInfo
    {
        private string _ProviderName = ProviderResource.ProviderName;
        private string _ProviderDisplayName = ProviderResource.ProviderDisplayName;
        private string _ProviderDescription = ProviderResource.ProviderDescription;
        private System.Drawing.Icon _ProviderIcon = ProviderResource.VMIIcon;
       
        /// <summary>
        /// This list is static and shared by all instances; only the first constructor call fills it.
        /// </summary>
        private static List<IManagedObjectTypeDescriptor> _ManagedObjectTypeDescriptors = new List<IManagedObjectTypeDescriptor>();
        /// <summary>
        /// Used as the last argument, an ordering value, of the one descriptor built in
        /// InitializeManagedObjectTypeDescriptors.
        /// </summary>
        private int _ManagedObjectOrder = 90;
        /// <summary>
        /// This instance initializer can read strManagedObjectTypeGUID because static field
        /// initializers run before any instance is constructed.
        /// </summary>
        private Guid _ManagedObjectTypeGUID = new Guid(strManagedObjectTypeGUID);
        private string _ManagedObjectTypeName = ProviderResource.ManagedObjectTypeName;
        private Icon _ManagedObjectIcon = ProviderResource.VirtualServer;
        private string _ManagedObjectTypeProviderDescription = ProviderResource.ManagedObjectTypeProviderDescription;
        private IChangeReporterSessionProvider _SessionProvider;
        private IChangeReporterSessionReportRunner _SessionReportRunner;
        /// <summary>
        /// Opened under HKEY_LOCAL_MACHINE by GetProviderInstallPath, which reads the InstallPath
        /// value from it.
        /// </summary>
        private static string strProviderRegKey = "SOFTWARE\\EllaVan\\Change Reporter for VI3";
        private static string strProviderInstallPath = "InstallPath";
        /// <summary>
        /// Appended straight to the install path with no separator added, so the registry value has
        /// to end with a path separator.
        /// </summary>
        private static string strProviderEngineModuleName = "CRVM.exe";
        private static string strManagedObjectTypeGUID = "{2E912C3D-595D-458c-AB1C-A2BAC8A964CF}";
        /// <summary>
        /// Only the first construction in the process adds the descriptor; later instances find the
        /// shared list already filled.
        /// </summary>
        public ChangeReporterProvider()
        {
            InitializeManagedObjectTypeDescriptors();
        }
        /// <summary>
        /// Returns the same object, since this class implements every provider interface itself.
        /// </summary>
        public IChangeReporterProvider Provider
        {
            get
            {
                return this;
            }
        }
        public IChangeReporterProviderType ProviderType
        {
            get
            {
                return this;
            }
        }

        /// <summary>
        /// Each read builds a new control, so callers own the instance they get.
        /// </summary>
        public UserControl SessionControl
        {
            get { return new SessionUserControl(); }
        }

        public override void UpdateScheduleTask(IChangeReporterProviderClientProxy clientProxy)
        {
            // Parses the managed object's stored provider configuration into a fresh configurator;
            // only its EnableProvider flag is read below.
            VMICRConfigurator configurator = new VMICRConfigurator();
            configurator.Load((clientProxy.ProviderConfiguration));
            ChangeReporterConfigurator.ChangeReporterConfigurator changeReporterConfigurator =
               (ChangeReporterConfigurator.ChangeReporterConfigurator)clientProxy.ChangeReporterConfigurator;
               
            // The lookup is tried twice, with a 5 ms pause between tries.
            Task task = ProviderTask(ProviderTaskName(clientProxy));
            if (task == null)
            {
                System.Threading.Thread.Sleep(5);
                task = ProviderTask(ProviderTaskName(clientProxy));
            }
            // A task that is still missing after the retry is left alone, as in 092's FS.
            if (task == null)
            {
                base.UpdateScheduleTask(clientProxy);
                return;
            }
            // Clears or sets only the Disabled bit: for example, flags Disabled|X with
            // EnableProvider true become X, and flags X with it false become X|Disabled.
            bool itsOK = configurator.Configuration.EnableProvider;
            task.Flags = itsOK ? task.Flags & ~(TaskFlags.Disabled) : task.Flags | TaskFlags.Disabled;

            ScheduleTaskCommandLineCreator commandLineCreator = new ScheduleTaskCommandLineCreator();

            // Engine path is the registry install path followed by the engine module name, as
            // built in GetProviderEngineModulePath.
            task.ApplicationName = GetProviderEngineModulePath();
            // The command line is built from the client proxy, with an empty string as the second
            // argument.
            task.Parameters = commandLineCreator.CreateTaskScheduleCommandLine(clientProxy, string.Empty);


            // These casts need the proxy to be a ProviderReference whose ManagedObject is a
            // ChangeReporterConfigurator.ManagedObject; otherwise they throw InvalidCastException.
            string accountName = ((ChangeReporterConfigurator.ManagedObject)((ProviderReference)clientProxy).ManagedObject).CurrentAccountName;
            // With no account name, the task keeps whatever account it already had.
            if (!string.IsNullOrEmpty(accountName))
            {
                string accountPassword = ((ChangeReporterConfigurator.ManagedObject)((ProviderReference)clientProxy).ManagedObject).CurrentAccountPassword;
                task.SetAccountInformation(accountName, accountPassword);
            }

            // The task is saved before the base update runs.
            SaveTask(task);
            base.UpdateScheduleTask(clientProxy);
        }


        /// <summary>
        /// Only the ProviderDisabled and ProviderEnabled actions change the task state; any other
        /// action does nothing, and an e that is not UpdateEventArgs makes the cast throw.
        /// </summary>
        public void Update(IChangeReporterProviderClientProxy clientProxy, EventArgs e)
        {
            UpdateEventArgs updateEventArgs = (UpdateEventArgs)e;
            if (updateEventArgs.UpdateActionReference.ToString() == "ProviderDisabled")
            {
                ChangeScheduleTaskState(clientProxy, false);
            }
            if (updateEventArgs.UpdateActionReference.ToString() == "ProviderEnabled")
            {
                ChangeScheduleTaskState(clientProxy, true);
            }
        }


        public string[] ProviderTaskDescription
        {
            get
            {
                // A new two-element array is built on each read, so callers may change it freely.
                string[] providerTaskDescription = { ProviderResource.ProviderTaskDescriptionZero, ProviderResource.ProviderTaskDescriptionOne };
                return providerTaskDescription;
            }
        }
        public string ProviderName
        {
            get { return _ProviderName; }
        }

        public string ProviderDescription
        {
            get { return _ProviderDescription; }
        }

        public string ProviderDisplayName
        {
            get { return _ProviderDisplayName; }
        }

        public Icon ProviderIcon
        {
            get { return _ProviderIcon; }
        }

        public Guid ManagedObjectTypeGUID
        {
            get { return _ManagedObjectTypeGUID; }
        }

        public string ManagedObjectTypeName
        {
            get { return _ManagedObjectTypeName; }
        }

        public Icon ManagedObjectTypeIcon
        {
            get { return _ManagedObjectIcon; }
        }

        public string ManagedObjectTypeProviderDescription
        {
            get { return _ManagedObjectTypeProviderDescription; }
        }

        public Type FormType
        {
            get { return typeof(VMI3CRUserControl); }
        }

        public Type ViewType
        {
            get { return typeof(ProviderFormView); }
        }

        public List<WizardPage> WizardPages(WizardSheet wizard, IChangeReporterProviderClientProxy clientProxy)
        {
            List<WizardPage> wizardPages = new List<WizardPage>();
            // Exactly one wizard page is added: the recipients and credentials page.
            wizardPages.Add(new ProviderWizardPage(wizard, clientProxy));
            return wizardPages;
        }

        public string ProviderConfigStringRepresentation(IChangeReporterProviderClientProxy clientProxy)
        {
            VMICRConfigurator changesMonitoringCS = new VMICRConfigurator();
            changesMonitoringCS.Load((clientProxy.ProviderConfiguration));
            // When the stored representation is null or empty, a tab-indented "none" line takes
            // its place in the resource format.
            return string.Format(ProviderResource.ProviderConfigStringRepresentation,
                string.IsNullOrEmpty(changesMonitoringCS.Configuration.ConfigStringRepresentation) ? "\tnone\r\n" : changesMonitoringCS.Configuration.ConfigStringRepresentation);
        }
        public IChangeReporterSessionProvider InitializeSessionProvider(IChangeReporterProviderClientProxy clientProxy)
        {
            // Each call creates a new session object and replaces the one DeleteSession will use.
            _SessionProvider = new CRVMLib.coll_sess();
            // Converts by numeric value from eAgents to eSessionProvider, so the two enums must
            // agree on the value of agtVM.
            sessioninterfaces.eSessionProvider provid = (sessioninterfaces.eSessionProvider)eAgents.agtVM;

            string strCollection = ((EllaVan.ChangeReporterConfigurator.ChangeReporterConfigurator)(clientProxy.ChangeReporterConfigurator)).Configuration.Settings.RepositorySettings.StoreDataPath;
            // Retention is counted in days; it sets the cutoff for pruning below.
            int lifeSession = ((EllaVan.ChangeReporterConfigurator.ChangeReporterConfigurator)(clientProxy.ChangeReporterConfigurator)).Configuration.Settings.RepositorySettings.SessionRetension;

            // Builds the folder from the configuration repository root, the encoded managed object
            // name and a fixed provider subfolder, each joined with backslashes.
            string pathToSessions = Repository.GetConfigurationRepositary(true) + @"\Sessions\" + clientProxy.ManagedObjectName + @"\VMware Virtual Center Change Reporter\";

            // Pruning is skipped when the folder does not exist; the session object is still
            // initialized below.
            if (Directory.Exists(pathToSessions))
            {
                sessioninterfaces.Sessions.SessionManager<CRVMLib.one_session> sessrep = new sessioninterfaces.Sessions.SessionManager<CRVMLib.one_session>(pathToSessions);
                sessrep.Load();

                sessioninterfaces.Session.SessionFilter<CRVMLib.one_session> filter = new sessioninterfaces.Session.SessionFilter<CRVMLib.one_session>();
                // Keeps sessions generated strictly before now minus the retention; with 30 days,
                // a session made 31 days ago matches and is removed, one made 29 days ago stays.
                filter.AddFilter("DateTimeGenerated", DateTime.Now.AddDays(-lifeSession), sessioninterfaces.Filter.FilterClause.Lt);


                // Enumerates the filtered result while removing items from the manager's own
                // collection, then Save writes the remaining sessions back to the folder.
                sessioninterfaces.Sessions.SessionCollection<CRVMLib.one_session> tmp = sessrep.Filter(filter);
                foreach (var item in tmp)
                {
                    sessrep.SessionCollection.Remove(item);
                }
                sessrep.Save();
            }

            // The session object receives the store path and the managed object name decoded from
            // its encoded form.
            _SessionProvider.Initialize(strCollection, sessioninterfaces.Shared_Methods.ConvertEncodedManObjNameToNormal(clientProxy.ManagedObjectName), provid);

            return _SessionProvider;
        }
        public IChangeReporterSessionReportRunner InitializeSessionReportRunner(IChangeReporterProviderClientProxy clientProxy)
        {
            // Each call creates a new report runner and stores it in the field.
            _SessionReportRunner = new CRVMLib.report_create();

            return _SessionReportRunner;
        }

        /// <summary>
        /// Relies on _SessionProvider from an earlier InitializeSessionProvider call on this same
        /// instance.
        /// </summary>
        public void DeleteSession(IChangeReporterProviderClientProxy clientProxy,
            IChangeReporterSession session)
        {
            string strCollection = ((EllaVan.ChangeReporterConfigurator.ChangeReporterConfigurator)(clientProxy.ChangeReporterConfigurator)).Configuration.Settings.RepositorySettings.StoreDataPath;
            _SessionProvider.DeleteSession(strCollection, Shared_Methods.ConvertEncodedManObjNameToNormal(clientProxy.ManagedObjectName), session);

        }

        protected override string ProviderTaskName(IChangeReporterProviderClientProxy clientProxy)
        {
            // The resource format string gets the managed object name as its only argument, so
            // each managed object has its own task name.
            string providerTaskName = string.Format(ProviderResource.ProviderTaskName, clientProxy.ManagedObjectName);
            return providerTaskName;
        }

        protected override string GetProviderEngineModulePath()
        {
            // Plain string concatenation: install path C:\P\ gives C:\P\ plus the module name.
            return GetProviderInstallPath() + ChangeReporterProvider.strProviderEngineModuleName;
        }

        protected override string GetProviderInstallPath()
        {
            // Reads the 64/32-bit view that the process opens by default; the value is cast to
            // string as stored.
            RegistryKey rk = Registry.LocalMachine.OpenSubKey(strProviderRegKey);
            string VMProviderInstallPath = (string)rk.GetValue(strProviderInstallPath);
            return VMProviderInstallPath;
        }
        public List<IManagedObjectTypeDescriptor> ManagedObjectTypeDescriptors
        {
            // Returns the shared static list itself, not a copy, so callers see and affect the
            // same list.
            get { return _ManagedObjectTypeDescriptors; }
        }

        public UserControl QuickReportControl
        {
            get { return new QuickReportUserControl(); }
        }

        /// <summary>
        /// Every read of this property throws.
        /// </summary>
        public object ExternalValue
        {
            get { throw new Exception("The method or operation is not implemented."); }
        }
        public int DBversion
        {
            // Parsed from a resource string on each read; text that is not a number makes
            // int.Parse throw FormatException.
            get { return int.Parse(Properties.Resources.DB_version); }
        }

        public string ProductCode
        {
            get { return VMI3ChangeReporterProvider.Properties.Untranslatable.ProductCode; }
        }
        public int DB_productCode
        {
            get { return int.Parse(Properties.Resources.DB_ProductCode); }
        }

        public string ProductName
        {
            get { return VMI3ChangeReporterProvider.Properties.Untranslatable.ProductName; }
        }

        public string[] ProductCodes
        {
            get
            {
                // Comma-separated resource text is split, trimmed and uppercased: "ab, cd" becomes
                // {"AB", "CD"}.
                var str = VMI3ChangeReporterProvider.Properties.Untranslatable.ShortProductCodes;
                var array = str.Split(',');
                for (int i = 0; i < array.Length; i++)
                    array[i] = array[i].Trim().ToUpper();
                return array;
            }
        }

        public string DBScriptName
        {
            get { return VMI3ChangeReporterProvider.Properties.Untranslatable.DBScriptName; }
        }

        /// <summary>
        /// Nothing is held per client proxy here, so release has no work to do.
        /// </summary>
        public void Release(IChangeReporterProviderClientProxy clientProxy)
        {
            
        }


        private void InitializeManagedObjectTypeDescriptors()
        {
            // The list is static, so this guard makes the add happen once per process rather than
            // once per instance.
            if (_ManagedObjectTypeDescriptors.Count > 0)
                return;
            _ManagedObjectTypeDescriptors.Add(new IManagedObjectTypeDescriptor(_ManagedObjectTypeGUID,
                _ManagedObjectTypeName, _ManagedObjectIcon, _ManagedObjectTypeProviderDescription, _ManagedObjectOrder));
        }

        #region IChangeReporterProvider Members

        public string ProviderTaskPanelCaption
        {
            get { return ProviderResource.ProviderTaskPanelCaption; }
        }

        /// <summary>
        /// Explicit interface implementation that forwards to the base class's ScheduleTask.
        /// </summary>
        Task IChangeReporterProvider.ScheduleTask(IChangeReporterProviderClientProxy a)
        {
            return base.ScheduleTask(a);
        }

        #endregion
    }
}
