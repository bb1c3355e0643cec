/*
 * Acts as the change-reporter provider for computer collections. It supplies identity text, icons,
 * wizard pages, licensing numbers and version numbers, and it manages two scheduled tasks per
 * managed object: a main task and an additional task. UpdateScheduleTask loads the provider
 * configuration, refreshes the main task and then the additional task, and finally saves the
 * command-line parameters. Property and command queries go to a ChangeReporterProvider3 instance,
 * and UseAgents pushes the agents flag and the client proxy into that instance. The second set of
 * provider interfaces is served by a ChangeReporterProvider2 that holds a reference back to this
 * object.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;

using EllaVan.ChangeReporterProviderInterfaces;
using EllaVan.ChangeReporterConfigurator;
using EllaVan.Shared.ChangeReporterProvider;

using SCMLib;
using EllaVanLib.WizardFramework;
using sessioninterfaces;
using EllaVanLib.ImageTools;
using EllaVanLib.TaskScheduler;
using SCMLib.Sessions;
using SCMLib.NMC;

namespace EllaVan.SCChangeReporterProvider
{
    /// <summary>
    /// Most members return fixed resources or build small objects on demand. The mutable state is
    /// the session provider, the client proxy, the cached assembly version and the static
    /// descriptor list.
    /// </summary>
    public class ChangeReporterProvider :  ProviderScheduleTaskController<ScheduleTaskCommandLineCreator>,
        IChangeReporterSQLRetensionProvider<SQLRetensionSettings>, IChangeReporterAgentsProvider, IChangeReporterIconPresenter, IChangeReporterProvidedInfo, IChangeReporterProvider, IChangeReporterProviderAdditionalTask, IChangeReporterProviderInterfaces, IChangeReporterProviderInterfaces2, IChangeReporterProviderProperties, IChangeReporterProviderType, IChangeReporterSubscriptionProvider, ILicensedItemsCounter, IProductVersion, IChangeReporterProviderLicInfo
    {
        /// <summary>
        /// ChangeReporterProvider2 is created first and receives this instance, so it can call back
        /// into this provider.
        /// </summary>
        public ChangeReporterProvider()
        {
            m_changeReporterProvider2 = new ChangeReporterProvider2(this);
            // The descriptor list is static, so only the first instance fills the list all
            // instances share.
            InitManagedObjectTypeDescriptors();
        }

        #region Private Variables

        /// <summary>
        /// Every instance shares this one list, and ManagedObjectTypeDescriptors returns the list
        /// object itself, not a copy, so a change made by any caller is seen by all instances.
        /// </summary>
        private static List<IManagedObjectTypeDescriptor> s_managedObjectTypeDescriptors = new List<IManagedObjectTypeDescriptor>();

        /// <summary>
        /// TryGetPropertyValue and TryExecuteCommand forward to this object, and UseAgents keeps
        /// its enabled flag and client proxy current.
        /// </summary>
        private ChangeReporterProvider3 m_PropertiesImpl  = new ChangeReporterProvider3();

        private ChangeReporterProvider2 m_changeReporterProvider2;

        private IChangeReporterSessionReportRunner m_sessionReportRunner;

        /// <summary>
        /// Assigned only by InitializeSessionProvider. DeleteSession dereferences it, so
        /// InitializeSessionProvider must run first on the same instance.
        /// </summary>
        private IChangeReporterSessionProvider m_iChangeReporterSessionProvider;

        private IChangeReporterProviderClientProxy m_clientProxy;

        /// <summary>
        /// This field and the ones that follow up to m_managedObjectTypeOrder are the values packed
        /// into the single descriptor created by InitManagedObjectTypeDescriptors.
        /// </summary>
        private Guid m_managedObjectTypeGUID = ManagedObjectGUID.ComputerCollectionGuid;

        private string m_managedObjectTypeName = ProviderStrings.GetText07();

        private Icon m_managedObjectTypeIcon = EllaVan.ComputerCollectionCRProviderType.SharedRecources.ComputerCollectionIcon;

        private string m_managedObjectTypeProviderDescription = EllaVan.ComputerCollectionCRProviderType.SharedRecources.ComputerCollectionDescription;

        private int m_managedObjectTypeOrder = 30;

        private string m_providerName = ProviderStrings.GetText13();

        private string m_providerDisplayName = ProviderStrings.GetText11(); 

        private string m_providerDescription = ProviderStrings.GetText10();

        private Icon m_providerIcon = ProviderStrings.GetIconLarge(); 

        /// <summary>
        /// The same creator builds the parameters for both scheduled tasks and also saves them in
        /// UpdateScheduleTask.
        /// </summary>
        private ScheduleTaskCommandLineCreator m_scheduleTaskCommandLineCreator = new ScheduleTaskCommandLineCreator();

        /// <summary>
        /// Null until GetAssemblyVersion first reads the executing assembly's version; that method
        /// then caches it here.
        /// </summary>
        private Version m_providerVersion;

        private readonly int m_EMCMajorVersion = EMCVersionConstants.MajorVersion;

        private readonly int m_EMCMinorVersion = EMCVersionConstants.MinorVersion;

        #endregion

        #region IChangeReporterProviderType members

        public IChangeReporterProvider Provider
        {
            get { return this; }
        }

        public IChangeReporterProviderType ProviderType
        {
            get { return this; }
        }

        public string ProviderName
        {
            get { return m_providerName; }
        }

        public string ProviderDescription
        {
            get { return m_providerDescription; }
        }

        public string ProviderDisplayName
        {
            get { return m_providerDisplayName; }
        }

        public Icon ProviderIcon
        {
            get { return m_providerIcon; }
        }

        public Type FormType
        {
            get { return typeof(SCUserControl); }
        }

        public Type ViewType
        {
            get { return typeof(ProviderFormView); }
        }

        public string[] ProviderTaskDescription
        {
            get 
            { 
                // A new two-element array is built on every read, so callers can change it without
                // affecting later reads. It holds the same texts as ProviderTaskStatusDescription.
                string[] strings = new string[2];
                strings[0] = ProviderStrings.GetText15();
                strings[1] = ProviderStrings.GetText14();
                return strings;
            }
        }

        /// <summary>
        /// The changes-types page comes before the mail-recipients page. The proxy passed in is
        /// also kept in m_clientProxy.
        /// </summary>
        public List<WizardPage> WizardPages(WizardSheet wizard, IChangeReporterProviderClientProxy clientProxy)
        {
            List<WizardPage> pages = new List<WizardPage>();

            pages.Add(new ChangesTypesWizardPage(wizard, clientProxy, this));
            pages.Add(new MailRecipientsWizardPage(wizard, clientProxy, this));

            this.m_clientProxy = clientProxy;

            return pages;
        }

        public string ProviderConfigStringRepresentation(IChangeReporterProviderClientProxy clientProxy)
        {
            // The configuration is rebuilt from the proxy's stored provider configuration each
            // time; nothing is cached between calls.
            SCConfigurator wmiConfigurator = new SCConfigurator();

            wmiConfigurator.Load(clientProxy.ProviderConfiguration);

            // An empty configuration summary is replaced by a fixed lookup string, so the first
            // section never formats empty text.
            string configurationString = string.IsNullOrEmpty(wmiConfigurator.Configuration.ConfigStringRepresentation) ?
                StringTable.LookupString(111606595) : wmiConfigurator.Configuration.ConfigStringRepresentation;


            string monitoringString = string.Empty;

            // When nothing is enabled, monitoringString stays string.Empty, and the second section
            // is formatted with an empty value.
            if (wmiConfigurator.Configuration.Configuration.IsSomethingEnabled())
            {
                MonInfoRepresentation m = new MonInfoRepresentation(wmiConfigurator.Configuration.Configuration);
                monitoringString = String.IsNullOrEmpty(m.ToString()) ? StringTable.LookupString(111606595) : m.ToString();
            }

            string configRes = String.Format(ProviderStrings.GetText08(), configurationString);

            // The monitoring section is added only when the first formatted section is non-empty.
            // It is separated from that section by two line breaks, giving the shape "section1,
            // blank line, section2".
            if (!String.IsNullOrEmpty(configRes))
            {
                configRes += Environment.NewLine;
                configRes += Environment.NewLine;
                configRes += String.Format(ProviderStrings.GetText12(), monitoringString);
            }

            return configRes;
        }

        public void Update(IChangeReporterProviderClientProxy clientProxy, EventArgs e)
        { }

        /// <summary>
        /// Each task update runs in its own try block, so a failure in the main task is traced and
        /// the additional task is still updated. SaveSCCRParameters then runs in every case, and it
        /// has no handler of its own.
        /// </summary>
        public override void UpdateScheduleTask(IChangeReporterProviderClientProxy clientProxy)
        {
            SCConfigurator configurator = new SCConfigurator();
            configurator.Load(clientProxy.ProviderConfiguration);

            try
            {
                // The EnableProvider flag from the configuration decides whether the task's
                // DISABLED flag is set or cleared.
                this.ProviderTaskScheduleUpdate(clientProxy, configurator.Configuration.EnableProvider);
            }
            catch (Exception e)
            {
                Tracer.TraceFormatInfo(StringTable.LookupString(111606615), new Object[] { e });
            }

            try
            {
                this.ProviderTaskScheduleUpdateAdditional(clientProxy, configurator.Configuration.EnableProvider);
            }
            catch (Exception e)
            {
                Tracer.TraceFormatInfo(StringTable.LookupString(111606666), new Object[] { e });
            }


            m_scheduleTaskCommandLineCreator.SaveSCCRParameters(clientProxy);

        }

        public void Release(IChangeReporterProviderClientProxy clientProxy)
        {
            EllaVan.ChangeReporterConfigurator.ChangeReporterConfigurator config = ((EllaVan.ChangeReporterConfigurator.ChangeReporterConfigurator)clientProxy.ChangeReporterConfigurator);
            string rootPath = config.Configuration.Settings.RepositorySettings.StoreDataPath;
            SessionProvider sessionProvider = new SessionProvider();

            // DeleteAdditionalTask traces its own errors, so the cache-file cleanup below still
            // runs if deleting the task fails.
            this.DeleteAdditionalTask(clientProxy);

            
            //delete cached file
            string pathPart = SCMLib.Funcs.GetXmlPath(EditionType.EllaVanAuditor);
            // The cache file name is the managed object name plus a fixed suffix, placed in the
            // XML directory of the edition.
            pathPart = Path.Combine(pathPart, clientProxy.ManagedObjectName + StringTable.LookupString(111606782));
            try
            {
                // Any exception from the delete is swallowed, so Release completes even when the
                // file cannot be removed.
                File.Delete(pathPart);
            }
            catch (Exception)
            {
            }
        }

        public IChangeReporterSessionProvider InitializeSessionProvider(IChangeReporterProviderClientProxy clientProxy)
        {
            EllaVan.ChangeReporterConfigurator.ChangeReporterConfigurator config = ((EllaVan.ChangeReporterConfigurator.ChangeReporterConfigurator)clientProxy.ChangeReporterConfigurator);
            string rootPath = config.Configuration.Settings.RepositorySettings.StoreDataPath;
            int sessionsRetention = config.Configuration.Settings.RepositorySettings.SessionRetension;

            // Old sessions are pruned, using the retention count from the repository settings,
            // before the new provider opens the same root path and object name.
            SessionHelper.DeleteOldSessionsExceptTwo(rootPath, clientProxy.ManagedObjectName, 0, sessionsRetention);

            // Each call replaces the stored provider, so DeleteSession always works through the
            // most recently initialized one.
            m_iChangeReporterSessionProvider = new SessionProvider();
            m_iChangeReporterSessionProvider.Initialize(rootPath, clientProxy.ManagedObjectName, eSessionProvider.EllaVanAuditor);
            
            return m_iChangeReporterSessionProvider;
        }

        public void DeleteSession(IChangeReporterProviderClientProxy proxy, IChangeReporterSession session)
        {
            string ManagedObjectName = proxy.ManagedObjectName;
            // The stored session provider receives null for its first argument and the proxy's
            // managed object name.
            this.m_iChangeReporterSessionProvider.DeleteSession(null, ManagedObjectName, session);
        }
        
        public IChangeReporterSessionReportRunner InitializeSessionReportRunner(IChangeReporterProviderClientProxy clientProxy)
        {
            // Returns the field as it stands; this method builds nothing.
            return m_sessionReportRunner;
        }

        public string ProviderTaskPanelCaption
        {
            get { return ProviderStrings.GetText17(); }
        }

        public List<IManagedObjectTypeDescriptor> ManagedObjectTypeDescriptors
        {
            get { return s_managedObjectTypeDescriptors; }
        }

        public UserControl SessionControl
        {
            // A new control is created on every read.
            get { return new SessionUserControl(); }
        }

        public UserControl QuickReportControl
        {
            // No quick-report control is offered; callers receive null.
            get { return null; }
        }
        #endregion

        #region IChangeReporterProviderType2 members
        /// <summary>
        /// Both explicit members return the same ChangeReporterProvider2 object created in the
        /// constructor.
        /// </summary>
        IChangeReporterProviderType2 IChangeReporterProviderInterfaces2.ProviderType
        {
            get { return m_changeReporterProvider2; }
        }

        IChangeReporterProvider2 IChangeReporterProviderInterfaces2.Provider
        {
            get { return m_changeReporterProvider2; }
        }
    
        #endregion

        #region IChangeReporterLicInfo members

        #region public members

        public string[] ProductCodes
        {
            get
            {
                // A new one-element array is built on every read.
                string[] productCodes = new string[1];

                productCodes[0] = StringTable.LookupString(111606769);

                return productCodes;
            }
        }

        public string ProductName
        {
            get
            {
                return StringTable.LookupString(111606724);
            }
        }

        public int DB_productCode
        {
            get
            {
                return 8;
            }
        }

        public string ProductCode 
        {
            get { return StringTable.LookupString(111605082); }
        }

        public int DBversion
        {
            get { return 13; }
        }

        public Object ExternalValue
        {
            get
            {
                // Every read of this property throws, so callers must not read it.
                throw new Exception(StringTable.LookupString(111606329));
            }
        }

        public string DBScriptName
        {
            get
            {
                return SCMLib.ResourcesEx.DBScriptName;
            }
        }

        public LicensedItemsCounter ItemsCounter
        {
            get
            {
                return LicHelper.ItemsCounter; 
            }
        }

        #endregion

        #endregion

        #region IChangeReporterAgentsProvider Members

        public void UseAgents(IChangeReporterProviderClientProxy clientProxy, bool useAgents)
        {
            // The configuration is loaded from the proxy, changed, and written back through the
            // proxy's ProviderConfiguration setter. Without that assignment, the change would
            // exist only in the local configurator.
            SCConfigurator iniConfigurator = new SCConfigurator();
            iniConfigurator.Load(clientProxy.ProviderConfiguration);
            iniConfigurator.Configuration.UseAgents = useAgents;

            clientProxy.ProviderConfiguration = iniConfigurator.Save();

            // The same useAgents value is passed as the enabled state of the properties object, so
            // property queries see the new setting.
            m_PropertiesImpl.SetProviderEnabled(useAgents);
            m_PropertiesImpl.SetClientProxy(clientProxy);
        }

        public string GetSubscriptionDataPath(IChangeReporterProviderClientProxy clientProxy)
        {
            return Shared_Methods.GetProviderSubscriptionFilePath(clientProxy.ManagedObjectName, eSessionProvider.EllaVanAuditor);
        }

        #endregion

        #region Provider Scheduler functions

        string ProviderAdditionalTaskName(IChangeReporterProviderClientProxy clientProxy)
        {
            // The additional task name is derived from the main task name, so both tasks follow
            // the same managed object name.
            return string.Format(StringTable.LookupString(111606379), this.ProviderTaskName(clientProxy) );
        }

        private void ProviderTaskScheduleUpdate(IChangeReporterProviderClientProxy clientProxy, bool isEnabled)
        {
            // ProviderTask is given the task name and returns the task to edit. Its existing
            // parameters are passed in when the new command line is built.
            Task scTask = this.ProviderTask(this.ProviderTaskName(clientProxy));

            scTask.Parameters = m_scheduleTaskCommandLineCreator.CreateTaskScheduleCommandLine(clientProxy, scTask.Parameters);
            scTask.ApplicationName = this.GetProviderEngineModulePath();
            scTask.WorkingDirectory = this.GetProviderInstallPath();

            ManagedObject mcfg = ((ManagedObject)((ProviderReference)clientProxy).ManagedObject);

            // When no account name is stored, the task's existing account information is left
            // unchanged.
            if (!string.IsNullOrEmpty(mcfg.CurrentAccountName))
                scTask.SetAccountInformation(mcfg.CurrentAccountName, mcfg.CurrentAccountPassword);

            // AND-ing with the complement clears only the DISABLED bit, and OR-ing sets only that
            // bit, so every other task flag is kept.
            if (isEnabled)
                scTask.Flags = scTask.Flags & ~TaskFlags.DISABLED;
            else
                scTask.Flags = scTask.Flags | TaskFlags.DISABLED;

            this.SaveTask(scTask);
        }

        private void ProviderTaskScheduleUpdateAdditional(IChangeReporterProviderClientProxy clientProxy, bool isEnabled)
        {
            Task scTask = this.ProviderTask(this.ProviderAdditionalTaskName(clientProxy));

            // The additional task uses the same generated command line as the main task, wrapped
            // in an extra format string.
            scTask.Parameters = String.Format(StringTable.LookupString(111606347), m_scheduleTaskCommandLineCreator.CreateTaskScheduleCommandLine(clientProxy, scTask.Parameters));
            scTask.ApplicationName = this.GetProviderEngineModulePath();
            scTask.WorkingDirectory = this.GetProviderInstallPath();

            ManagedObject mcfg = ((ManagedObject)((ProviderReference)clientProxy).ManagedObject);

            if (!string.IsNullOrEmpty(mcfg.CurrentAccountName))
                scTask.SetAccountInformation(mcfg.CurrentAccountName, mcfg.CurrentAccountPassword);

            if (isEnabled)
                scTask.Flags = scTask.Flags & ~TaskFlags.DISABLED;
            else
                scTask.Flags = scTask.Flags | TaskFlags.DISABLED;

            // A default trigger is added only when the task has none, so any existing triggers are
            // left as they are.
            if (scTask.Triggers.Count == 0)
            {
                DateTime forcedTime = DateTime.Now;
                int duratinMinutes = 60;
                int intervalMinutes = 1440;
                intervalMinutes -= duratinMinutes;
                // A daily trigger starts at the current hour and minute, with DurationMinutes set
                // to 1380 (1440 minus 60) and IntervalMinutes set to 60. For example, created at
                // 14:05, it starts at 14:05 each day and repeats every 60 minutes for 1380
                // minutes.
                DailyTrigger trigger = new DailyTrigger((short)forcedTime.Hour, (short)forcedTime.Minute);
                trigger.DurationMinutes = intervalMinutes;
                trigger.IntervalMinutes = duratinMinutes;

                // Default startup time
                scTask.Triggers.Add(trigger);
            }

            this.SaveTask(scTask);
        }

        public void ScheduleAdditionalTask(IChangeReporterProviderClientProxy clientProxy)
        {
            try
            {
                // The task is always enabled here. Errors are traced and not rethrown.
                this.ProviderTaskScheduleUpdateAdditional(clientProxy, true);
            }
            catch (Exception ex)
            {
                string string1 = StringTable.LookupString(111606359);
                Object[] objectArray2 = new Object[] {ex.Message };

                Trace.TraceError(string1, objectArray2);
            }
        }

        public void DeleteAdditionalTask(IChangeReporterProviderClientProxy clientProxy)
        {
            try
            {
                ScheduledTasks scheduledTasks = new ScheduledTasks();

                // The name searched for is the additional task name passed through one more format
                // string, because that is the form compared against the scheduler's task list.
                string task = string.Format(StringTable.LookupString(111606409), this.ProviderAdditionalTaskName(clientProxy));

                // The names are copied into a list so Contains can check for the task first; when
                // the task is missing, nothing is deleted.
                List<string> tasks = new List<string>(scheduledTasks.GetTaskNames());
                if (tasks.Contains(task))
                    scheduledTasks.DeleteTask(task);
            }
            catch (Exception ex)
            {
                string string1 = StringTable.LookupString(111606431);
                Object[] objectArray2 = new Object[] { ex.Message };

                Trace.TraceError(string1, objectArray2);
            }
        }
        #endregion

        #region IChangeReporterProviderInterfaces members

        public Icon GetIcon(IconSize iconSize)
        {
            // Every case, including default, assigns a new icon from ProviderStrings, so this
            // initial value is always replaced.
            Icon sizedIcon = m_providerIcon;

            switch (iconSize)
            {
                case IconSize.IconSize16:
                    sizedIcon = ProviderStrings.GetIconLarge();
                    break;
                case IconSize.IconSize24:
                    sizedIcon = ProviderStrings.GetIconSmall();
                    break;
                case IconSize.IconSize36:
                    sizedIcon = ProviderStrings.GetIconWarning();
                    break;
                default:
                    sizedIcon = ProviderStrings.GetIconLarge();
                    break;
            }

            return sizedIcon;
        }

        #endregion

        #region IChangeReporterSQLRetensionProvider<SQLRetensionSettings>

        public SQLRetensionSettings RetensionSettings(IChangeReporterProviderClientProxy clientProxy)
        {
            // The data path combines the provider name with the managed object name.
            string outDataPath = SCMLib.Funcs.Combine(m_providerName , clientProxy.ManagedObjectName);
            SQLRetensionSettings sQLRetensionSettings = new SQLRetensionSettings(outDataPath, StringTable.LookupString(111606519));
            // By default, retention is off, with 30 days as the default storage period.
            sQLRetensionSettings.DefaultRetentionEnabled = false;
            sQLRetensionSettings.DefaultStoreDays = 30;

            return sQLRetensionSettings;
        }

        #endregion

        #region IProductVersion Members

        /// <summary>
        /// Both version properties read the cached assembly version through GetAssemblyVersion.
        /// </summary>
        public int MajorVersion { get { return this.GetAssemblyVersion().Major; } }

        public int MinorVersion { get { return this.GetAssemblyVersion().Minor; } }

        public int EMCMajorVersion
        {
            get { return m_EMCMajorVersion; }
        }

        public int EMCMinorVersion
        {
            get { return m_EMCMinorVersion; }
        }

        private Version GetAssemblyVersion()
        {
            // The executing assembly is read only once; later calls return the cached Version.
            if (m_providerVersion == null)
                m_providerVersion = Assembly.GetExecutingAssembly().GetName().Version;

            return m_providerVersion;
        }

        #endregion

        public Guid ManagedObjectTypeGUID { get { return m_managedObjectTypeGUID; } }

        public string ManagedObjectTypeName { get { return m_managedObjectTypeName; } }

        public Icon ManagedObjectTypeIcon { get { return m_managedObjectTypeIcon; } }

        public string ManagedObjectTypeProviderDescription { get { return m_managedObjectTypeProviderDescription; } }

        protected override string ProviderTaskName(IChangeReporterProviderClientProxy clientProxy)
        {
            // The console name is formatted into an inner string first, and then combined with the
            // managed object name, so the task name changes with the object name.
            return string.Format(ProviderStrings.GetText16(), string.Format(StringTable.LookupString(111606495), ConfigurationSettings.EllaVanManagamentConsoleName), clientProxy.ManagedObjectName);
        }

        protected override string GetProviderEngineModulePath()
        {
            // The engine executable path is built by joining the install directory with a fixed
            // file name.
            return SCMLib.Funcs.Combine(this.GetProviderInstallPath(), StringTable.LookupString(111606057));
        }

        protected override string GetProviderInstallPath()
        {
            return SCMLib.Funcs.GetSCMLibDirectory();
        }

        private void InitManagedObjectTypeDescriptors()
        {
            // Returning early once the list has an entry keeps the shared list to a single
            // descriptor, no matter how many instances are created.
            if (s_managedObjectTypeDescriptors.Count > 0)
                return;
            s_managedObjectTypeDescriptors.Add(new IManagedObjectTypeDescriptor(m_managedObjectTypeGUID, m_managedObjectTypeName, m_managedObjectTypeIcon, m_managedObjectTypeProviderDescription, m_managedObjectTypeOrder));
        }

        /// <summary>The provider keeps no rules of its own: no folder.</summary>
        string IChangeReporterProvidedInfo.ProviderRulesFolderPath
        {
            get { return null; }
        }

        public string[] ProviderTaskStatusDescription
        {
            get 
            {
                // Builds the same two texts as ProviderTaskDescription, in a new array each time.
                string[] strings = new string[2];
                strings[0] = ProviderStrings.GetText15();
                strings[1] = ProviderStrings.GetText14();
                return strings;
            }
        }

        private void DeleteSessionCacheFile(IChangeReporterProviderClientProxy clientProxy)
        {
            string pathPart = Shared_Methods.GetProviderSubscriptionFilePath(clientProxy.ManagedObjectName, eSessionProvider.EllaVanAuditor);
            
            if (File.Exists(pathPart))
                File.Delete(pathPart);
        }

        public bool TryGetPropertyValue<T>(SupportedPropertiesType property, out T value)
        {
            // Forwards to the ChangeReporterProvider3 instance; a false result is returned as is.
            return m_PropertiesImpl.TryGetPropertyValue<T>(property, out value);
        }

        public bool TryExecuteCommand<T>(SupportedCommandsType type, T parameters) where T : ICommandInputParameter
        {
            // Forwards to the ChangeReporterProvider3 instance, with the same type and parameter
            // passed through.
            return m_PropertiesImpl.TryExecuteCommand<T>(type, parameters);
        }

        Task IChangeReporterProvider.ScheduleTask(IChangeReporterProviderClientProxy clientProxy)
        {
            // The explicit interface member delegates to the base scheduling controller's
            // ScheduleTask.
            return base.ScheduleTask(clientProxy);
        }
    }
}
