/*
 * Plugs a change reporter into the host as a provider whose sessions are opened with the
 * FileSystem session kind. ChangeReporterProvider exposes names, icons, UI types and wizard pages,
 * controls the scheduled task that runs the engine, and creates collection sessions and report
 * runners. Its configuration arrives as XML on the client proxy and is read through FSConfigurator
 * into FSConfiguration, whose EnableProvider flag decides whether the scheduled task is disabled.
 * The install folder comes from a registry value under HKLM, and the engine path and rules folder
 * are built by appending resource strings to it. A companion ChangeReporterProvider2, created in
 * the constructor, answers the second interface set with computer-collection UI types and shared
 * object types.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml.Serialization;
using Microsoft.Win32;
using EllaVan.ChangeReporterConfigurator;
using EllaVan.ChangeReporterProviderInterfaces;
using EllaVan.ComputerCollectionCRProviderType;
using EllaVanLib;
using EllaVanLib.TaskScheduler;
using EllaVanLib.WizardFramework;

namespace EllaVan.FSChangeReporterProvider
{
    public class ChangeReporterProvider :
        ProviderScheduleTaskController<ScheduleTaskCommandLineCreator>,
        IChangeReporterProvider,
        IChangeReporterProviderInterfaces,
        IChangeReporterProviderInterfaces2,
        IChangeReporterProviderType,
        sessioninterfaces.IChangeReporterProviderLicInfo
        {
        #region ----------------  private members ----------------

        private string providerName = AppResources.ResourceString16();
        private string providerDisplayName = AppResources.ResourceString15();
        private string providerDescription = AppResources.ResourceString14();
        private Icon providerIcon = AppResources.ResourceIcon01();

        /// <summary>
        /// Priority passed with the one descriptor that SetyManagedObjectTypeDescriptors builds for
        /// the shared static list.
        /// </summary>
        private int __managedObjectTypePriority = 40;

        /// <summary>
        /// Set by InitializeSessionProvider and read by Release and DeleteSession, so those two
        /// need InitializeSessionProvider to have run on this instance first; until then it is
        /// null.
        /// </summary>
        private sessioninterfaces.IChangeReporterSessionProvider session;
        private sessioninterfaces.IChangeReporterSessionReportRunner reportRunner;
        private ChangeReporterProvider2 provider2 = null;


        /// <summary>
        /// This list is static, so every instance shares it. Only the first constructor call fills it.
        /// </summary>
        private static List<IManagedObjectTypeDescriptor> _managedObjectTypeDescriptors = new List<IManagedObjectTypeDescriptor>();

        private static string _registryKey = MessageResources.ResourceString11();

        private static string _registryValue = MessageResources.ResourceString06();

        private static string _engine = MessageResources.ResourceString04();


        /// <summary>
        /// MO_GUID is declared further down, but static fields are initialized before any instance
        /// field, so it already holds its value here; a string that is not in GUID form makes
        /// construction throw FormatException.
        /// </summary>
        private Guid __managedObjectTypeGUID = new Guid(MO_GUID);
        private string __managedObjectTypeName = AppResources.ResourceString07();
        private Icon __managedObjectTypeIcon = AppResources.ResourceIcon06();
        private string __managedObjectTypeProviderDescription = AppResources.ResourceString08();
        
        private static string MO_GUID = ManagedObjectGUID.ComputerCollection;
        private static string rulesInstallPath = MessageResources.ResourceString09();

        #endregion


        public ChangeReporterProvider()
        {
            // provider2 is created before the descriptor list is filled and keeps a back-reference
            // to this instance.
            provider2 = new ChangeReporterProvider2(this);
            SetyManagedObjectTypeDescriptors();
        }

        #region ----------------  IProviderObject implementation  ----------------

        public IChangeReporterProvider Provider => this;

        public IChangeReporterProviderType ProviderType => this;

        public string ProviderName => providerName;

        public string ProviderDescription => providerDescription;

        public string ProviderDisplayName => providerDisplayName;

        public Icon ProviderIcon => providerIcon;

        public Guid ManagedObjectTypeGUID => __managedObjectTypeGUID;

        public string ManagedObjectTypeName => __managedObjectTypeName;

        public Icon ManagedObjectTypeIcon => __managedObjectTypeIcon;

        public string ManagedObjectTypeProviderDescription => __managedObjectTypeProviderDescription;

        public Type FormType => typeof (FSUserControl);

        public Type ViewType =>
            typeof (ProviderFormView);

        public List<WizardPage> WizardPages(WizardSheet wizard, IChangeReporterProviderClientProxy clientProxy)
        {
            List<WizardPage> wizardPages = new List<WizardPage>
            {
                new ProviderWizardPage(wizard, clientProxy)
            };
            return wizardPages;
        }

        public string[] ProviderTaskDescription => new[] { AppResources.ResourceString20(), AppResources.ResourceString21() };

        /// <summary>
        /// Loads the proxy's XML into a fresh FSConfigurator and formats a two-line text: the
        /// configuration summary, then the checked mail recipients from GetMailList.
        /// </summary>
        public string ProviderConfigStringRepresentation(IChangeReporterProviderClientProxy clientProxy)
        {
            string representation = string.Empty;
            FSConfigurator configurator = new FSConfigurator();
            configurator.Load(clientProxy.ProviderConfiguration);
            // When ConfigStringRepresentation is null or empty, an encoded fallback string fills
            // the first placeholder instead.
            representation = string.Format(AppResources.ResourceString11(),
                string.IsNullOrEmpty(configurator.Configuration.ConfigStringRepresentation)
                    ? EncodedStrings.DecodeString(-606309819)
                    : configurator.Configuration.ConfigStringRepresentation);
            representation += Environment.NewLine;
            representation += string.Format(AppResources.ResourceString12(), GetMailList(configurator));
            return representation;
        }

        /// <summary>
        /// Concatenates each checked address wrapped in the two bracket strings, with no separator
        /// between entries; with addresses a (checked), b (unchecked) and c (checked) the result is
        /// bracket+a+close+bracket+c+close.
        /// </summary>
        private string GetMailList(FSConfigurator configurator)
        {
            string mailesString = string.Empty;
            string bracket = EncodedStrings.DecodeString(-606309805);
            string bracketClose = EncodedStrings.DecodeString(-606309797);
            foreach (MailAddress mailAddress in configurator.Configuration.MailReadsAddresses)
            {
                if (mailAddress.Checked)
                {
                    mailesString += bracket;
                    mailesString += mailAddress.Mail;
                    mailesString += bracketClose;
                }
            }
            if (!string.IsNullOrEmpty(mailesString))
            {
                return mailesString;
            }
            // When no address is checked, or the list is empty, a single bracketed placeholder
            // from StringResources is returned instead of an empty string.
            return bracket + StringResources.ResourceString06() + bracketClose;
        }

        public string ProviderTaskPanelCaption => AppResources.ResourceString18();

        #endregion

        #region ----------------  internal Functions  ----------------



        /// <summary>
        /// The name includes the managed object's name, giving each managed object its own task;
        /// UpdateScheduleTask looks the task up by this same name.
        /// </summary>
        protected override string ProviderTaskName(IChangeReporterProviderClientProxy clientProxy)
        {
            string taskName = string.Format(AppResources.ResourceString17(), clientProxy.ManagedObjectName);
            return taskName;
        }

        protected override string GetProviderEngineModulePath()
        {
            return GetProviderInstallPath() + _engine;
        }

        /// <summary>
        /// The engine path and rules folder are plain concatenations onto this value, with no
        /// separator added between folder and suffix.
        /// </summary>
        protected override string GetProviderInstallPath()
        {
            RegistryKey key = Registry.LocalMachine.OpenSubKey(_registryKey);
            string installPath = (string)key.GetValue(_registryValue);
            return installPath;
        }

        public override void UpdateScheduleTask(IChangeReporterProviderClientProxy clientProxy)
        {
            FSConfigurator configurator = new FSConfigurator();
            configurator.Load(clientProxy.ProviderConfiguration);
            Task task = ProviderTask(ProviderTaskName(clientProxy));
            if (task == null)
            {
                // If the first lookup returns null, waits 5 ms and tries once more; if the task is
                // still missing, the flag update is skipped but the base update below still runs.
                System.Threading.Thread.Sleep(5);
                task = ProviderTask(ProviderTaskName(clientProxy));
            }
            if (task != null)
            {
                bool enabled = configurator.Configuration.EnableProvider;
                // Only the Disabled bit changes: enabling clears it with & ~, disabling sets it
                // with |, and every other flag keeps its value.
                task.Flags = enabled
                    ? (task.Flags & ~TaskFlags.Disabled)
                    : (task.Flags | TaskFlags.Disabled);
                SaveTask(task);
            }
            base.UpdateScheduleTask(clientProxy);
        }

        #endregion

        #region ----------------  IChangeReporterProvider implementation  ----------------

        /// <summary>
        /// Each call creates a new session and replaces the stored one. It opens the session on the
        /// repository's StoreDataPath for this managed object and then prunes old sessions. The
        /// configurator must be the concrete ChangeReporterConfigurator, or the casts throw
        /// InvalidCastException.
        /// </summary>
        public sessioninterfaces.IChangeReporterSessionProvider InitializeSessionProvider(IChangeReporterProviderClientProxy clientProxy)
        {
            session = new FSCRLib.CollectionSession();
            string connectionString = ((ChangeReporterConfigurator.ChangeReporterConfigurator)clientProxy.ChangeReporterConfigurator).Configuration.Settings.RepositorySettings.StoreDataPath;
            sessioninterfaces.eSessionProvider provider = sessioninterfaces.eSessionProvider.FileSystem;
            session.Initialize(connectionString, clientProxy.ManagedObjectName, provider);
            // With SessionRetension 30, sessions of this managed object older than now minus 30
            // days are deleted each time a session provider is initialized.
            int days = ((ChangeReporterConfigurator.ChangeReporterConfigurator)clientProxy.ChangeReporterConfigurator).Configuration.Settings.RepositorySettings.SessionRetension;   
            ((FSCRLib.CollectionSession)session).DeleteOldSessions(clientProxy.ManagedObjectName, DateTime.Now.AddDays(-days));
            return session;
        }

        public void Release(IChangeReporterProviderClientProxy clientProxy)
        {
            ((FSCRLib.CollectionSession)session).DeleteOldSessions(clientProxy.ManagedObjectName, DateTime.Now.AddDays(1));
        }

        public void Update(IChangeReporterProviderClientProxy clientProxy, EventArgs e)
        {
            // The EventArgs must be an UpdateEventArgs; any other type makes this cast throw.
            UpdateEventArgs args = (UpdateEventArgs)e;
            // The action reference's ToString() is compared with two encoded action names: the
            // first disables the scheduled task, the second enables it, and any other action
            // leaves the task as it is.
            if (args.UpdateActionReference.ToString() == EncodedStrings.DecodeString(-606309852))
            {
                ChangeScheduleTaskState(clientProxy, false);
            }
            if (args.UpdateActionReference.ToString() == EncodedStrings.DecodeString(-606309829))
            {
                ChangeScheduleTaskState(clientProxy, true);
            }
            // Whatever the action was, the stored configuration is then loaded, saved back through
            // FSConfigurator and pushed with clientProxy.Update.
            FSConfigurator configurator = new FSConfigurator();
            configurator.Load(clientProxy.ProviderConfiguration);
            clientProxy.ProviderConfiguration = configurator.Save();
            clientProxy.Update();
        }

        public sessioninterfaces.IChangeReporterSessionReportRunner InitializeSessionReportRunner(IChangeReporterProviderClientProxy clientProxy)
        {

            // Each call creates a new report creator and replaces the stored one.
            reportRunner = new FSCRLib.ReportCreator();
            return reportRunner;
        }
         #endregion

        #region ----------------  IChangeReporterProviderTypeInterfaces implementation  ----------------

        public List<IManagedObjectTypeDescriptor> ManagedObjectTypeDescriptors => _managedObjectTypeDescriptors;

        public System.Windows.Forms.UserControl SessionControl => new SessionUserControl();

        public System.Windows.Forms.UserControl QuickReportControl => new QuickReportUserControl();

        /// <summary>
        /// Returns at once when the static list already has an entry, so a second construction
        /// finds Count 1 and adds nothing. Otherwise it adds one descriptor built from this
        /// instance's GUID, name, icon, description and priority 40.
        /// </summary>
        private void SetyManagedObjectTypeDescriptors()
        {
            List<IManagedObjectTypeDescriptor> managedObjectTypeDescriptors = _managedObjectTypeDescriptors;
            if (managedObjectTypeDescriptors.Count > 0)
                return;
            managedObjectTypeDescriptors.Add(new IManagedObjectTypeDescriptor(__managedObjectTypeGUID, __managedObjectTypeName, __managedObjectTypeIcon, __managedObjectTypeProviderDescription, __managedObjectTypePriority));
        }
        #endregion


        #region ----------------  ChangeReporterProviderInterfaces2.IChangeReporterProviderInterfaces2 implementation  ----------------

        /// <summary>
        /// Reads the registry again on every access and appends the rules suffix to the install
        /// folder.
        /// </summary>
        public string ProviderRulesFolderPath => GetProviderInstallPath() + rulesInstallPath;

        /// <summary>
        /// Through IChangeReporterProviderInterfaces2, Provider and ProviderType resolve to the
        /// companion provider2, whereas the public properties of the same names return this
        /// instance.
        /// </summary>
        IChangeReporterProvider2 IChangeReporterProviderInterfaces2.Provider => provider2;

        IChangeReporterProviderType2 IChangeReporterProviderInterfaces2.ProviderType => provider2;

        /// <summary>
        /// Each comma-separated entry is trimmed and upper-cased; a resource text "ab, cd" would
        /// give { "AB", "CD" }.
        /// </summary>
        public string[] ProductCodes => MessageResources.ResourceString10().Split(',' ).Select(x => x.Trim().ToUpper()).ToArray();

        public string ProductName => MessageResources.ResourceString08();

        public string ProductCode => MessageResources.ResourceString07();

        /// <summary>
        /// Int32.Parse runs on every access and throws FormatException if the resource text is not
        /// an integer; DB_productCode below behaves the same way.
        /// </summary>
        public int DBversion => Int32.Parse(MessageResources.ResourceString03());

        public object ExternalValue => throw new System.Exception(EncodedStrings.DecodeString(-606309871));

        public int DB_productCode => 
            Int32.Parse(MessageResources.ResourceString02());

        public void DeleteSession(IChangeReporterProviderClientProxy clientProxy, sessioninterfaces.IChangeReporterSession session)
        {
            // The parameter named session hides the field, so this.session is the stored session
            // provider, which deletes the caller's session with null as its first argument.
            this.session.DeleteSession(null, clientProxy.ManagedObjectName, session);
        }

        public string DBScriptName => AppResources.ResourceString04();
        #endregion

       

        #region  IChangeReporterProviderInterfaces.IChangeReporterProvider implementation

        /// <summary>
        /// Explicit implementation that forwards to the base class's ScheduleTask.
        /// </summary>
        Task IChangeReporterProvider.ScheduleTask(IChangeReporterProviderClientProxy e) =>
            base.ScheduleTask(e);

        #endregion
    }


    /// <summary>
    /// Companion object for the second interface set: it supplies computer-collection form and view
    /// types, a computer-selection wizard page, and two shared object types.
    /// </summary>
    public class ChangeReporterProvider2 : IChangeReporterProvider2, IChangeReporterProviderType2, ISharedObjectTypes
    {
        #region ---------------------  IChangeReporterProvider2 realization --------------------------
        private ChangeReporterProvider changeReporterProvider;

        public ChangeReporterProvider2(ChangeReporterProvider changeReporterProvider)
        {
            this.changeReporterProvider = changeReporterProvider;
            // The sharedObjectTypes initializer runs before this constructor body, so the list
            // exists here even though it is declared at the end of the class.
            SetSharedObjectsProvidersTypeDescription();
        }

        #endregion

        #region ---------------------  IChangeReporterProviderType2 realization --------------------------

        public Type FormType => typeof (ComputerCollectionCRProviderType.ComputerCollectionUserControl);

        public Type ViewType => typeof(ComputerCollectionCRProviderType.ProviderFormView );

        public WizardPage WizardPage(WizardSheet wizard, object managedObject) =>
            new SpecifyComputersWizardPage(wizard, managedObject);

        /// <summary>
        /// The cast to ScopeNode makes the call bind to the private typed overload rather than to
        /// this method; a parentNode of another type throws InvalidCastException.
        /// </summary>
        public object SnapInNodes(IChangeReporterProviderClientProxy2 clientProxy,
            object parentNode) =>
                SnapInNodes(clientProxy, (Microsoft.ManagementConsole.ScopeNode)parentNode);

        public void Update(IChangeReporterProviderClientProxy2 clientProxy, object sender,
            EventArgs args)
        {
            ComputerCollectionEventArgs eventArgs = (ComputerCollectionEventArgs)args;
        }

        List<ISharedObjectType> ISharedObjectTypes.SharedObjectTypes => sharedObjectTypes;
        #endregion

        #region -----------------  Internal methods  ---------------------------
        private Microsoft.ManagementConsole.ScopeNodeCollection SnapInNodes(IChangeReporterProviderClientProxy2 clientProxy,
            Microsoft.ManagementConsole.ScopeNode parentNode)
        {
           // Returns a new, empty collection on every call.
           Microsoft.ManagementConsole.ScopeNodeCollection collection = new Microsoft.ManagementConsole.ScopeNodeCollection();
            return collection;
        }




        private void SetSharedObjectsProvidersTypeDescription()
        {
            // Adds two entries to this instance's own list on each construction, unlike the static
            // descriptor list in ChangeReporterProvider, which is filled only once.
            sharedObjectTypes.Add(new ISharedObjectType(AppResources.ResourceString02(), AppResources.ResourceIcon01()));
            sharedObjectTypes.Add(new ISharedObjectType(AppResources.ResourceString23(), AppResources.ResourceIcon07()));
        }
        #endregion

        #region ----------------------  Private fields  ---------------------

        private List<ISharedObjectType> sharedObjectTypes = new List<ISharedObjectType>();
        
        #endregion
    }
}
