using Microsoft.Win32;
using EllaVan.ChangeReporterConfigurator;
using EllaVan.ChangeReporterProviderInterfaces;
using EllaVan.ComputerCollectionCRProviderType;
using EllaVanLib.TaskScheduler;
using EllaVanLib.WizardFramework;
using SQLCRLib;
using SQLCRLib.ServerSessions.Version1;
using sessioninterfaces;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using MassUpdates = EllaVan.ChangeReporterProviderInterfaces.MassUpdates;

namespace EllaVan.SQLChangeReporterProvider
{
    // Schedule controller
    public class ChangeReporterProvider : ProviderScheduleTaskController<ScheduleTaskCommandLineCreator>,
IChangeReporterProvider, IChangeReporterProviderInterfaces, IChangeReporterProviderInterfaces2, IChangeReporterProviderType, IChangeReporterProviderLicInfo
    {
        /// <summary>
        /// Set only by InitializeSessionProvider; DeleteSession and Release use it, so that method
        /// must run before either.
        /// </summary>
        IChangeReporterSessionProvider sessionProvider;
        IChangeReporterSessionReportRunner sessionReportRunner;
        #region IChangeReporterProvider members

        // Members
        private string name = Strings.Name();
        private string displayName = Strings.DisplayName();
        private string description = Strings.Description();
        private Icon icon = Resources.GetIcon();
        /// <summary>
        /// Static, so every instance shares one list, and only the first constructor call fills it.
        /// </summary>
        private static List<IManagedObjectTypeDescriptor> managedObjectTypeDescriptors = new List<IManagedObjectTypeDescriptor>();
        private static string providerRegKeyPath = ProviderStrings.ProviderRegKeyPath();
        private static string installPath = ProviderStrings.ProviderInstallPath();
        private static string providerEngineName = ProviderStrings.ProviderEngineName();
        private int taskPeriodDefault = 60;
        private static string managedObjectGUID = ManagedObjectGUID.ComputerCollection;
        /// <summary>
        /// Reads the static managedObjectGUID, which is set before any instance field initializer
        /// runs; throws FormatException if that string is not in GUID format.
        /// </summary>
        private Guid managedObjectTypeGUID = new Guid(managedObjectGUID);
        private string managedObjectTypeName = Strings.ManagedObjectTypeName();
        private Icon managedObjectTypeIcon = Strings.ManagedObjectTypeIcon();
        private string managedObjectTypeProviderDescription = Strings.ManagedObjectTypeProviderDescription();
        private static string ProviderRulesFolder = ProviderStrings.ProviderRuleFolder();
        private ChangeReporterProvider2 changeReporterProvider2;
        public ChangeReporterProvider() {
            // The companion object gets a back-reference to this instance; its constructor only
            // stores it and fills its shared object types.
            changeReporterProvider2 = new ChangeReporterProvider2(this);
            // Instance field initializers have already run, so the GUID, name, icon, description
            // and default period passed to the descriptor are set.
            InitManagedObjectTypeDescriptors(); // Add computer collection Managed Object Type
        }
        #region IChangeReporterProvider Members

        /// <summary>
        /// The provider interface
        /// </summary>
        public IChangeReporterProvider Provider
        {
            // No validation for this provider
            get { return this; }
        }

        /// <summary>
        /// The provider type interface
        /// </summary>
        public IChangeReporterProviderType ProviderType
        {
            get { return this; }
        }

        /// <summary>
        /// The name of provider
        /// </summary>
        public String ProviderName
        {
            get { return name; }
        }

        /// <summary>
        /// Provider description 
        /// </summary>
        public String ProviderDescription
        {
            get { return description; }
        }

        /// <summary>
        /// The provider's display name
        /// </summary>
        public String ProviderDisplayName
        {
            get { return displayName; }
        }

        /// <summary>
        /// The provider's icon
        /// </summary>
        public Icon ProviderIcon
        {
            get { return icon; }
        }

        /// <summary>
        /// The managed object type GUID
        /// SQL - assigns GUID to ComputerCollection ManagedObjectType
        /// </summary>
        public Guid ManagedObjectTypeGUID
        {
            get { return managedObjectTypeGUID; }
        }

        /// <summary>
        /// The managed object type name
        /// SQL - assigns name to ComputerCollection ManagedObjectType
        /// </summary>
        public string ManagedObjectTypeName
        {
            get { return managedObjectTypeName; }
        }

        /// <summary>
        /// The managed object type icon.
        /// SQL - assigns icon to ComputerCollection ManagedObjectType
        /// </summary>
        public Icon ManagedObjectTypeIcon
        {
            get { return managedObjectTypeIcon; }
        }

        /// <summary>
        /// The provider managed object type description.
        /// </summary>
        public string ManagedObjectTypeProviderDescription
        {
            get { return managedObjectTypeProviderDescription; }
        }

        /// <summary>
        /// Type of form. Must have IChangeReporterProviderFormView interface
        /// </summary>
        public Type FormType
        {
            get { return typeof(SQLUserControl); }
        }

        /// <summary>
        /// Type of view form
        /// </summary>
        public Type ViewType
        {
            get { return typeof(ProviderFormView); }
        }


        /// <summary>
        /// Builds a new list holding a single page on every call.
        /// </summary>
        public List<WizardPage> WizardPages(WizardSheet wizard, IChangeReporterProviderClientProxy clientProxy)
        {
            List<WizardPage> myList = new List<WizardPage>();
            myList.Add(new ProviderWizardPage(wizard, clientProxy));
            return myList;
        }

        /// <summary>
        /// Creates string representation of server session configuration
        /// Used for displaying in snapin task panel
        /// </summary>
        /// <param name="clientProxy"></param>
        /// <returns></returns>
        public string ProviderConfigStringRepresentation(IChangeReporterProviderClientProxy clientProxy)
        {
            // The configuration is parsed again from the proxy on each call, so the summary always
            // reflects the stored settings.
            SQLConfigurator sqlConfigurator = new SQLConfigurator();
            sqlConfigurator.Load(clientProxy.ProviderConfiguration);
            // Argument {0} falls back to Strings.Empty() when the stored text is null or empty;
            // {1} is yes or no for data-change auditing.
            string configStr = string.Format(ProviderStrings.ProviderConfigStringRepresentation(),
                                             string.IsNullOrEmpty(sqlConfigurator.Configuration.ConfigStringRepresentation)
                                                 ? Strings.Empty()
                                                 : sqlConfigurator.Configuration.ConfigStringRepresentation,
                                             sqlConfigurator.Configuration.DMLConfig.Enabled ? Strings.Yes() : Strings.No());
            // Mail, row limit and rule lines appear only when data-change auditing is enabled.
            if (sqlConfigurator.Configuration.DMLConfig.Enabled)
            {
                string mail = string.Empty;
                string max = string.Empty;
                string rules = string.Empty;

                // Only checked addresses are listed; with none checked the mail part becomes
                // Strings.Empty().
                foreach (MailAddress mailAddress in sqlConfigurator.Configuration.MailDMLAddresses)
                {
                    if (mailAddress.Checked)
                    {
                        mail += Strings.Tab() + mailAddress.Mail + Strings.DoubleQuote();
                    }
                }
                mail = !string.IsNullOrEmpty(mail) ? mail.Remove(mail.Length - 2) : Strings.Empty();

                // A MaxRows value outside these four cases leaves max as an empty string.
                switch (sqlConfigurator.Configuration.DMLConfig.MaxRows)
                {
                    case DMLAuditMaximumRows._10000:
                        max = Strings._10000();
                        break;
                    case DMLAuditMaximumRows._1000:
                        max = Strings._1000();
                        break;
                    case DMLAuditMaximumRows._10:
                        max = Strings._10();
                        break;
                    case DMLAuditMaximumRows._all:
                        max = Strings.all();
                        break;
                }

                // Each rule is written through its ToString, one per line with a leading tab.
                foreach (DMLRule rule in sqlConfigurator.Configuration.DMLConfig.Rules)
                {
                    rules += Strings.Tab() + rule + Environment.NewLine;
                }

                // Drops only the last line break, e.g. two rules A and B give "\tA" + NewLine +
                // "\tB"; with no rules the text is Strings.Empty().
                rules = !string.IsNullOrEmpty(rules) ? rules.Remove(rules.Length - Environment.NewLine.Length) : Strings.Empty();
                configStr += Environment.NewLine + Environment.NewLine + string.Format(ProviderStrings.StringRepresentationDML(), mail, max, rules);
            }
            // The report format section is always added, after a blank line; the third argument is
            // a tab for indenting.
            configStr += Environment.NewLine + Environment.NewLine + string.Format(ProviderStrings.StringRepresentationHTML(), sqlConfigurator.Configuration.AdvancedConfig.ReportResultType == ReportResultType.HTML ? Strings.Yes() : Strings.No(), sqlConfigurator.Configuration.AdvancedConfig.IsArchiveAttach ? Strings.Yes() : Strings.No(), Strings.Tab());

            return configStr;
        }

        public string ProviderTaskPanelCaption
        {
            get { return ProviderStrings.ProviderTaskPanelCaption(); }
        }


        /// <summary>
        /// Returns name of the task for specific managed object
        /// </summary>
        /// <param name="clientProxy"> Provider </param>
        /// <returns>Task name as a string</returns>
        protected override string ProviderTaskName(IChangeReporterProviderClientProxy clientProxy)
        {
            // UpdateScheduleTask finds the task by this name, so one task exists per managed
            // object name.
            string taskName = string.Format(ProviderStrings.ProviderTaskName(),
                                            clientProxy.ManagedObjectName);
            return taskName;
        }

        protected override string GetProviderEngineModulePath()
        {
            // Plain concatenation with no separator added, so the install path or the engine name
            // must supply it.
            return GetProviderInstallPath() + providerEngineName;
        }

        protected override string GetProviderInstallPath()
        {
            
            // The key must exist under HKLM; OpenSubKey returns null when it does not, and the
            // next line would then throw.
            RegistryKey rkApp = Registry.LocalMachine.OpenSubKey(providerRegKeyPath);
            string appName = (string)rkApp.GetValue(installPath);
            return appName;
        }
        /// <summary>
        /// Updates scheduled task when user changes settings
        /// </summary>
        /// <param name="clientProxy"></param>
        public override void UpdateScheduleTask(IChangeReporterProviderClientProxy clientProxy)
        {
            SQLConfigurator sqlConfigurator = new SQLConfigurator();
            sqlConfigurator.Load(clientProxy.ProviderConfiguration);
            Task task = ProviderTask(ProviderTaskName(clientProxy));
            while (task == null)
            {
                Thread.Sleep(5);
                task = ProviderTask(ProviderTaskName(clientProxy));
            }
            // Only the Disabled bit changes; every other task flag is kept.
            bool isEnabled = sqlConfigurator.Configuration.EnableProvider;
            task.Flags = isEnabled ? (TaskFlags)task.Flags & ~TaskFlags.Disabled : (TaskFlags)task.Flags | TaskFlags.Disabled;
            // The flag change is saved before the base class updates the task.
            SaveTask(task);

            base.UpdateScheduleTask(clientProxy);
        }
        public IChangeReporterSessionProvider InitializeSessionProvider(IChangeReporterProviderClientProxy clientProxy)
        {
            // Each call replaces the previous session provider, so DeleteSession and Release act
            // on the latest one.
            sessionProvider = new coll_sess();
            string snapshotdirectory = ((ChangeReporterConfigurator.ChangeReporterConfigurator)clientProxy.ChangeReporterConfigurator).Configuration.Settings.RepositorySettings.StoreDataPath;
            eSessionProvider repository = eSessionProvider.LocalFile;
            sessionProvider.Initialize(snapshotdirectory, clientProxy.ManagedObjectName, repository);
            // Retention is counted in days back from now: 30 gives a cutoff of
            // DateTime.Now.AddDays(-30); 0 makes the cutoff now.
            int sessionRetension = ((ChangeReporterConfigurator.ChangeReporterConfigurator)clientProxy.ChangeReporterConfigurator).Configuration.Settings.RepositorySettings.SessionRetension;
            ((coll_sess)sessionProvider).DeleteOldSessions(clientProxy.ManagedObjectName, DateTime.Now.AddDays(-sessionRetension));
            return sessionProvider;
        }
        /// <summary>
        /// Performs necessary actions after provider configuration is changed
        /// </summary>
        /// <param name="clientProxy"></param>
        public void Release(IChangeReporterProviderClientProxy clientProxy)
        {
            ((coll_sess)sessionProvider).DeleteOldSessions(clientProxy.ManagedObjectName, DateTime.Now.AddDays(1));
        }

        /// <summary>
        /// Performs necesary action when configuration is updated from snapin
        /// </summary>
        /// <param name="clientProxy"></param>
        public void Update(IChangeReporterProviderClientProxy clientProxy, EventArgs e)
        {
            // Throws InvalidCastException unless the event arguments are UpdateEventArgs.
            UpdateEventArgs args = (UpdateEventArgs)e;
            // The action reference is compared as text; if it matches neither value the task state
            // stays as is, but the configuration is still re-saved.
            if (args.UpdateActionReference.ToString() == MassUpdates.DisableScheduleTask()) //disable
                ChangeScheduleTaskState(clientProxy, false);
            if (args.UpdateActionReference.ToString() == MassUpdates.EnableTaskScheduler()) //enable
                ChangeScheduleTaskState(clientProxy, true);
            // Round-trips the configuration through SQLConfigurator so the proxy stores it in the
            // form Save produces before Update runs.
            SQLConfigurator sqlConfigurator = new SQLConfigurator();
            sqlConfigurator.Load(clientProxy.ProviderConfiguration);
            clientProxy.ProviderConfiguration = sqlConfigurator.Save();
            clientProxy.Update();
        }

        public IChangeReporterSessionReportRunner InitializeSessionReportRunner(IChangeReporterProviderClientProxy clientProxy)
        {
            // A new runner is created and kept on each call.
            sessionReportRunner = new report_create();
            return sessionReportRunner;
        }


        /// <summary>
        /// Managed Object Types for this provider
        /// </summary>
        public List<IManagedObjectTypeDescriptor> ManagedObjectTypeDescriptors
        {
            get { return managedObjectTypeDescriptors; }
        }

        /// <summary>
        /// Initializes list of managed descriptors
        /// </summary>
        private void InitManagedObjectTypeDescriptors()
        {
            if (ManagedObjectTypeDescriptors.Count > 0)
                return;
            // The descriptor carries taskPeriodDefault (60) as the default task period.
            ManagedObjectTypeDescriptors.Add(new IManagedObjectTypeDescriptor(managedObjectTypeGUID, ManagedObjectTypeName, ManagedObjectTypeIcon, ManagedObjectTypeProviderDescription, taskPeriodDefault));
        }



        /// <summary>
        /// Rule folder Path
        /// </summary>
        public string ProviderRulesFolderPath
        {
            // The install path is read from the registry on every access, so this fails the same
            // way when the key is missing.
            get { return GetProviderInstallPath() + ProviderRulesFolder; }
        }

        /// <summary>
        /// The provider interface for Provider 2
        /// </summary>
        IChangeReporterProvider2 IChangeReporterProviderInterfaces2.Provider
        {
            // Both version-2 members return the one companion object made in the constructor.
            get { return changeReporterProvider2; }
        }

        /// <summary>
        /// The provider type interface for Provider 2
        /// </summary>
        IChangeReporterProviderType2 IChangeReporterProviderInterfaces2.ProviderType
        {
            get { return changeReporterProvider2; }
        }
        #endregion

        #endregion



        /// <summary>
        /// This property is used to obtain product code for CR SQL
        /// If department of license server is changed to another, (ex SQL AFG instead of SQL REGULAR)
        /// we'll have to change this property in order to get different (for example "SQL-AFG")product code 
        /// it is expected that product codes coming from License server will be divided by comma like below
        /// "SQL,SQL-AFG"
        /// </summary>
        public string[] ProductCodes
        {
            get
            {
                // Codes are comma separated, trimmed and upper-cased: " sql, sql-afg" gives {
                // "SQL", "SQL-AFG" }; an empty string gives one empty entry.
                string[] productCodeDivided = ProuctVersionInfo.ProductCodes().Split(new char[] { ',' });
                for (int i = 0; i < productCodeDivided.Length; i++)
                {
                    productCodeDivided[i] = productCodeDivided[i].Trim().ToUpper();
                }
                return productCodeDivided;
            }

        }

        public string ProductName
        {
            get { return ProuctVersionInfo.ProductName(); }
        }

        public string ProductCode
        {
            get { return ProuctVersionInfo.ProductCode(); }
        }

        public int DBversion
        {
            // int.Parse throws FormatException if the stored version is not an integer.
            get { return int.Parse(ProuctVersionInfo.ProductVersion()); }
        }

        public object ExternalValue
        {
            // Every read throws; callers must not read this property.
            get { throw new Exception("Not supported in this version of API"); }
        }



        public int DB_productCode
        {
            // int.Parse throws FormatException if the stored value is not an integer.
            get { return int.Parse(ProuctVersionInfo.ProductProperty()); }
        }

        public string[] ProviderTaskDescription
        {
            // Two description lines, in this fixed order.
            get { return new string[] { ProviderStrings.TaskDescription1(), ProviderStrings.TaskDescription2() }; }
        }




        #region IChangeReporterProvider Members


        /// <summary>
        /// Deletes selected session from local drives and ManagedObjectType's database
        /// </summary>
        /// <param name="clientProxy"></param>
        /// <param name="session"></param>
        public void DeleteSession(IChangeReporterProviderClientProxy clientProxy, IChangeReporterSession session)
        {
            // Deletes through the provider created by the last InitializeSessionProvider call.
            sessionProvider.DeleteSession(null, clientProxy.ManagedObjectName, session);
        }
        #endregion

        #region IChangeReporterProvider Members


        public UserControl SessionControl
        {
            // Each read creates a new control, which the caller then owns.
            get { return new SessionUserControl(); }
        }

        public UserControl QuickReportControl
        {
            // Each read creates a new control, which the caller then owns.
            get { return new QuickReportUserControl(); }
        }

        #endregion



        #region IChangeReporterProvider Members

        public string DBScriptName
        {
            get { return ProviderStrings.DBscriptName(); }
        }
        #endregion




        #region IChangeReporterProvider Members


        Task IChangeReporterProvider.ScheduleTask(IChangeReporterProviderClientProxy clientProxy)
        {
            // The explicit interface member forwards to the base class controller.
            return base.ScheduleTask(clientProxy);
        }

        #endregion
    }

    /// <summary>
    /// Companion that implements the version-2 interfaces for ChangeReporterProvider and exposes
    /// one shared object type.
    /// </summary>
    public class ChangeReporterProvider2 : IChangeReporterProvider2, IChangeReporterProviderType2, ISharedObjectTypes
    {
        private ChangeReporterProvider changeReporterProvider;
        private readonly List<ISharedObjectType> sharedObjectTypes = new List<ISharedObjectType>();

        #region Constructor

        public ChangeReporterProvider2(ChangeReporterProvider changeReporterProvider)
        {
            this.changeReporterProvider = changeReporterProvider;
            // Shared object types are filled once here; the list is later handed out as is, so
            // callers see and can change the same instance.
            GetSharedObjectTypes();
        }

        #endregion Constructor

        #region IChangeReporterProvider2 implementation

        #region IChangeReporterProviderType2 implementation

        /// <summary>
        /// Type of form. Must have IChangeReporterProviderFormView interface
        /// </summary>
        public Type FormType
        {
            // The version-2 form and view types differ from those of ChangeReporterProvider.
            get { return typeof(ComputerCollectionUserControl); }
        }

        /// <summary>
        /// The type of the provider's form's view.
        /// </summary>
        public Type ViewType
        {
            get { return typeof(EllaVan.ComputerCollectionCRProviderType.ProviderFormView); }
        }

        #endregion IChangeReporterProviderType2 implementation

        /// <summary>
        /// The wizard pages for the managed object and managed object type
        /// </summary>
        /// <param name="wizard"></param>
        /// <param name="managedObject"></param>
        /// <returns></returns>
        public WizardPage WizardPage(WizardSheet wizard, object managedObject)
        {
            return new SpecifyComputersWizardPage(wizard, managedObject);
        }

        /// <summary>
        /// The snap in nodes for this provider
        /// </summary>
        /// <param name="clientProxy"></param>
        /// <param name="parentNode"></param>
        /// <returns></returns>
        public object SnapInNodes(IChangeReporterProviderClientProxy2 clientProxy, object parentNode)
        {
            // After the cast, overload resolution picks the private ScopeNode overload, not this
            // method; throws InvalidCastException for any other node type.
            return SnapInNodes(clientProxy, (Microsoft.ManagementConsole.ScopeNode)parentNode);
        }

        /// <summary>
        /// Performs necessary action when configuration is updated from snap in
        /// </summary>
        /// <param name="clientProxy"></param>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public void Update(IChangeReporterProviderClientProxy2 clientProxy, object sender, EventArgs args)
        {
            ComputerCollectionEventArgs updateEventArgs = (ComputerCollectionEventArgs)args;
        }
        #endregion IChangeReporterProvider2 implementation

        List<ISharedObjectType> ISharedObjectTypes.SharedObjectTypes
        {
            get { return sharedObjectTypes; }
        }

        private Microsoft.ManagementConsole.ScopeNodeCollection SnapInNodes(IChangeReporterProviderClientProxy2 clientProxy, Microsoft.ManagementConsole.ScopeNode mmcTreeNode)
        {
            Microsoft.ManagementConsole.ScopeNodeCollection scopeNodes = new Microsoft.ManagementConsole.ScopeNodeCollection();
            return scopeNodes;
        }

        /// <summary>
        /// Adds the single shared type, domain controllers, keyed by its managed object type GUID.
        /// </summary>
        private void GetSharedObjectTypes()
        {
            // Domain controller
            sharedObjectTypes.Add(new ISharedObjectType(Strings.DomainControllers(), ComputerCollectionStrings.DCManagedObjectTypeGUID()));
        }
    }
}
