/*
 * Connects one change-reporting provider to a host framework through the interfaces it implements,
 * and serves the provider's names, icons, product codes, versions and UI controls. Scheduling is
 * handled by the base task controller; the overrides here supply the trigger, the task name and an
 * engine path built from an install path read from the registry database.
 * InitializeSessionProvider opens the session store for one managed object, purges sessions older
 * than the configured retention, and keeps that store in a field. DeleteSession then reuses that
 * field, so it must be called after InitializeSessionProvider. Database-import flags are read and
 * written in the registry database under a path made from the product code and the managed object
 * name.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using EllaVan.ChangeReporterConfigurator;
using EllaVan.ChangeReporterProviderInterfaces;
using EllaVanLib;
using EllaVanLib.ImageTools;
using EllaVanLib.SharedMemory;
using EllaVan.Shared.ChangeReporterProvider;

namespace EllaVan.GPChangeReporterProvider
{
    public class ChangeReporterProvider : ProviderScheduleTaskController<ScheduleTaskAdapter>, 
        IChangeReporterIconPresenter, IChangeReporterProvider, IChangeReporterProviderInterfaces,
        IChangeReporterProviderRunable, IChangeReporterProviderType, IChangeReporterSubscriptionProvider,
        IChangeReporterWebPresenter, IProductVersion, sessioninterfaces.IChangeReporterProviderLicInfo,
        IChangeReporterSession2DBImporter
    {
        #region [ Constructor ]

        /// <summary>
        /// Only the first instance fills the static list below, so every instance reads the same
        /// one-entry list.
        /// </summary>
        public ChangeReporterProvider()
        {
            #region [ Manages object types ]
            if (ManagedObjectTypeDescriptors.Count > 0)
                return;
            // Field initializers run before this constructor body, so the properties passed here
            // already hold their resource values. The descriptor carries registryProviderID, the
            // same number that is cast to a session provider ID elsewhere.
            ManagedObjectTypeDescriptors.Add(
                new IManagedObjectTypeDescriptor(
                    ManagedObjectTypeGUID,
                    ManagedObjectTypeName,
                    ManagedObjectTypeIcon,
                    ManagedObjectTypeProviderDescription,
                    registryProviderID
                    ));
            #endregion [ Manages object types ]
        }

        #endregion [ Constructor ]

        #region [ Members ]

        /// <summary>
        /// Each of these is read from the resources once per instance and returned unchanged by the
        /// matching property below.
        /// </summary>
        private string providerName = ProviderResource.ProviderName;
        private string providerDisplayName = ProviderResource.ProviderDisplayName;
        private string providerDescription = ProviderResource.ProviderDescription;
        private Icon providerIcon = ProviderResource.ProviderIcon;

        /// <summary>
        /// Cast to sessioninterfaces.eSessionProvider in InitializeSessionProvider and
        /// GetSubscriptionDataPath, and passed into the managed object type descriptor, so all
        /// three share one ID.
        /// </summary>
        private int registryProviderID = 20;//GPCR

        private sessioninterfaces.IChangeReporterSessionProvider _sessionProvider = null;
        private sessioninterfaces.IChangeReporterSessionReportRunner _sessionReportRunner = null;

        /// <summary>
        /// new Guid throws FormatException during construction if ManagedObjectGUID.Domain is not a
        /// valid GUID string.
        /// </summary>
        private Guid managedObjectTypeGUID = new Guid(ManagedObjectGUID.Domain);
        private string managedObjectTypeName = ProviderResource.ManagedObjectTypeName;
        private Icon managedObjectTypeIcon = ProviderResource.ManagedObjectTypeIcon;
        private string managedObjectProviderDescription = ProviderResource.ManagedObjectProviderDescription;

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
            get { return providerName; }
        }

        public string ProviderDescription
        {
            get { return providerDescription; }
        }

        public string ProviderDisplayName
        {
            get { return providerDisplayName; }
        }

        public Icon ProviderIcon
        {
            get { return providerIcon; }
        }

        public Guid ManagedObjectTypeGUID
        {
            get { return managedObjectTypeGUID; }
        }

        public string ManagedObjectTypeName
        {
            get { return managedObjectTypeName; }
        }

        public Icon ManagedObjectTypeIcon
        {
            get { return managedObjectTypeIcon; }
        }

        public string ManagedObjectTypeProviderDescription
        {
            get { return managedObjectProviderDescription; }
        }

        public Type FormType
        {
            get { return typeof(GPCRUserControl); }
        }

        public Type ViewType
        {
            get { return typeof(ProviderFormView); }
        }

        #endregion [ Members ]

        #region IChangeReporterProviderSchedulable members
        /// <summary>
        /// Adds the real-time trigger only when the task has no triggers yet, so triggers already
        /// on an existing task are left untouched.
        /// </summary>
        protected override void SetProviderTrigger(
            IChangeReporterProviderClientProxy clientProxy,
            EllaVanLib.TaskScheduler.Task providerTask)
        {
            if ((providerTask as EllaVanLib.TaskScheduler.Task).Triggers.Count == 0)
            {
                providerTask.Triggers.Clear();
                providerTask.Triggers.Add(EllaVanLib.AD_Utils.GetRealTimeTrigger());
            }
        }
        #endregion IChangeReporterProviderSchedulable members

        #region [ Provider wizard ]

        public System.Collections.Generic.List<EllaVanLib.WizardFramework.WizardPage> 
            WizardPages(EllaVanLib.WizardFramework.WizardSheet wizard,  IChangeReporterProviderClientProxy clientProxy)
        {
            // The wizard gets a single page, which receives both the sheet and the client proxy.
            System.Collections.Generic.List<EllaVanLib.WizardFramework.WizardPage> wpList = new List<EllaVanLib.WizardFramework.WizardPage>();

            // Create the first wizard page
            wpList.Add(new ProviderWizardPage(wizard, clientProxy));

            // Return the list of WizardPages
            return wpList;
        }
        #endregion [ Provider wizard ]

        /// <summary>
        /// Converts provider's configuration to the string representation
        /// </summary>
        /// <param name="clientProxy">Provider's client proxy</param>
        /// <returns>String representation</returns>
        public string ProviderConfigStringRepresentation(IChangeReporterProviderClientProxy clientProxy)
        {
            string strRetVal = string.Empty;

            // Instantiate the configurator object
            GPCRConfigurator configurator = new GPCRConfigurator();

            // Load configuration options from the Configuration Server Item
            configurator.Load(clientProxy.ProviderConfiguration);

            // When the stored representation is null or empty, ProviderResource.EmptyMailAddress
            // is put into the format string in its place.
            strRetVal = string.Format(ProviderResource.ConfigStrRepresentationFormat,
                (string.IsNullOrEmpty(configurator.Configuration.ConfigStringRepresentation) ? ProviderResource.EmptyMailAddress : configurator.Configuration.ConfigStringRepresentation));

            // Return the representation
            return strRetVal;
        }

        /// <summary>
        /// When deleting the managed object
        /// </summary>
        public void Update(IChangeReporterProviderClientProxy clientProxy, EventArgs e)
        {
            // Any action other than OnDeletedManagedObjects is ignored. For a deleted managed
            // object, the provider is switched off in its configuration, and the configuration is
            // written back to the proxy before UpdateScheduleTask. Keeping that order means the
            // task update reads the disabled configuration.
            UpdateEventArgs updateEvents = e as UpdateEventArgs;
            if (updateEvents.UpdateActionReference == UpdateActionReference.OnDeletedManagedObjects)
            {
                GPCRConfigurator configurator = new GPCRConfigurator();
                configurator.Load(clientProxy.ProviderConfiguration);
                configurator.Configuration.EnableProvider = false;
                clientProxy.ProviderConfiguration = configurator.Save();
                UpdateScheduleTask(clientProxy);
            }
        }

        public object ExternalValue
        {
            get { throw new Exception("The method or operation is not implemented."); }
        }

        #region IChangeReporterProviderInterfaces

        /// <summary>
        /// Gets task processes description.
        /// </summary>
        public string[] ProviderTaskDescription
        {
            get
            {
                string[] strProviderTaskDescription = { ProviderResource.TaskDescrLine1, ProviderResource.TaskDescrLine2 };
                return strProviderTaskDescription;
            }
        }

        /// <summary>
        /// Gets the control designed to view or configure report sessions. Provider developer should return a control.
        /// </summary>
        public System.Windows.Forms.UserControl SessionControl
        {
            // Each read creates a new control, so callers own every instance they get.
            get { return new SessionUserControl(); }
        }

        public System.Windows.Forms.UserControl QuickReportControl
        {
            get
            {
                return new ADCRLib.QuickReportUserControl();
            }
        }

        public void Release( IChangeReporterProviderClientProxy clientProxy)
        {
        }

        /// <summary>
        /// Instantiates the session provider
        /// </summary>
        /// <returns>Instance of the session provider</returns>
        public sessioninterfaces.IChangeReporterSessionProvider InitializeSessionProvider(IChangeReporterProviderClientProxy clientProxy)
        {
            // Cleans up old data IAW subscription
            _sessionProvider = new ADCRLib.coll_sess();

            sessioninterfaces.eSessionProvider _providerID = (sessioninterfaces.eSessionProvider)(registryProviderID);

            // The store path and retention come from the shared ChangeReporterConfigurator. The
            // cast assumes the proxy's configurator is that concrete type.
            string __storeDataPath = (clientProxy.ChangeReporterConfigurator as ChangeReporterConfigurator.ChangeReporterConfigurator).Configuration.Settings.RepositorySettings.StoreDataPath;
            int __sessionRetension = (clientProxy.ChangeReporterConfigurator as ChangeReporterConfigurator.ChangeReporterConfigurator).Configuration.Settings.RepositorySettings.SessionRetension;
            // The encoded managed object name is normalized before it is used as a storage key.
            // DeleteSession normalizes it the same way, so both methods address the same store.
            string __normalizedmanObjName = sessioninterfaces.Shared_Methods.ConvertEncodedManObjNameToNormal(clientProxy.ManagedObjectName);

            _sessionProvider.Initialize(__storeDataPath, __normalizedmanObjName, _providerID);

            // Sessions generated strictly before now minus the retention are deleted. For example,
            // with a retention of 30 and now at noon on day 31, a session from noon on day 1 stays
            // and one from 11:59 on day 1 is removed. A retention of 0 deletes every session
            // generated before now.
            DateTime minDate = DateTime.Now.AddDays(-__sessionRetension);
            var sessions2Delete = _sessionProvider.Sessions.FindAll(s => s.DateTimeGenerated < minDate);
            foreach (var session in sessions2Delete)
                _sessionProvider.DeleteSession(__storeDataPath, __normalizedmanObjName, session);

            return _sessionProvider;
        }

        public void DeleteSession(IChangeReporterProviderClientProxy clientProxy, sessioninterfaces.IChangeReporterSession session)
        {
            // Uses the same store path and normalized name as InitializeSessionProvider, then
            // removes the session from the provider stored there.
            string __storeDataPath = (clientProxy.ChangeReporterConfigurator as ChangeReporterConfigurator.ChangeReporterConfigurator).Configuration.Settings.RepositorySettings.StoreDataPath;
            string __normalizedmanObjName = sessioninterfaces.Shared_Methods.ConvertEncodedManObjNameToNormal(clientProxy.ManagedObjectName);
            _sessionProvider.DeleteSession(__storeDataPath, __normalizedmanObjName, session);
        }

        public sessioninterfaces.IChangeReporterSessionReportRunner InitializeSessionReportRunner(IChangeReporterProviderClientProxy clientProxy)
        {
            // Each call creates a new runner and keeps it in a field, but nothing else in this
            // class reads that field.
            _sessionReportRunner = new ADCRLib.report_create();
            return _sessionReportRunner;
        }

        /// <summary>
        /// Gets the task panel caption.
        /// </summary>
        public string ProviderTaskPanelCaption
        {
            get { return ProviderResource.ProviderTaskPanelCaption; }
        }

        protected override string ProviderTaskName(IChangeReporterProviderClientProxy clientProxy)
        {
            // The caption is formatted with the raw managed object name, not the normalized form
            // used for storage.
            string strTaskPanelCaption = string.Format(ProviderResource.TaskPanelCaption, clientProxy.ManagedObjectName); ;
            return strTaskPanelCaption;
        }

        protected override string GetProviderEngineModulePath()
        {
            // The two parts are joined by plain concatenation, so the stored install path must
            // already end with a directory separator for the module path to be correct.
            return GetProviderInstallPath() + ProviderResource.ProviderEngineModuleName;
        }

        protected override string GetProviderInstallPath()
        {
            // Initialize the placeholder
            string strRetVal = string.Empty;

            // Obtain install path data
            object providerInstallPath = EllaVanLib.DB_Utils.GetRegistryDBSetting(
                null, DBSchema.KeyPath, DBSchema.Value);

            // Convert.ToString on a null object returns an empty string, so a missing registry
            // value leads to an empty path rather than an exception.
            try
            {
                // Parse the provider setup path
                strRetVal = Convert.ToString(providerInstallPath);
            }
            catch
            {
                strRetVal = string.Empty;
            }

            // Return the parsed path
            return strRetVal;
        }

        #endregion IChangeReporterProviderInterface

        #region [ IChangeReporterProviderType ]

        /// <summary>
        /// Static, so every instance shares one list. ManagedObjectTypeDescriptors returns the list
        /// itself, so changes made by callers are seen by all instances.
        /// </summary>
        private static List<IManagedObjectTypeDescriptor> managedObjectTypeCollection = new List<IManagedObjectTypeDescriptor>();

        public List<IManagedObjectTypeDescriptor> ManagedObjectTypeDescriptors
        {
            get { return managedObjectTypeCollection; }
        }

        #endregion [ IChangeReporterProviderType ]

        #region [ IProductCode ]
        public string[] ProductCodes
        {
            get
            {
                // Splits on commas, then trims and upper-cases each part. For example, " ab, cd "
                // becomes ["AB", "CD"]. A new array is built on every read.
                string[] pc = ProductVersionResource.ProductCode.Split(',');
                for (int i = 0; i < pc.Length; i++)
                { pc[i] = pc[i].Trim().ToUpper(); }

                return pc;
            }
        }

        public string ProductName
        {
            get { return ProductVersionResource.ProductName; }
        }

        public string ProductCode
        {
            get { return ProductVersionResource.ProductCode; }
        }

        public int DBversion
        {
            // int.Parse throws FormatException if the resource text is not an integer. The same
            // applies to DB_productCode.
            get { return int.Parse(ProductVersionResource.DBVersion); }
        }

        public string DBScriptName
        {
            get { return ProductVersionResource.DBScriptFileName; }
        }

        #endregion [ IProductCode ]

        public int DB_productCode
        {
            get { return int.Parse(ProductVersionResource.DB_ProductCode); }
        }

        public void PrepareToRun(IChangeReporterProviderClientProxy clientProxy)
        {
                // Each managed object gets its own shared-memory segment, named by the status
                // prefix followed by the normalized object name. The Run value is written there
                // before the provider runs.
                SharedMemoryClass temp = new SharedMemoryClass(subscriptSM.SM_SubscribeStatus 
                    + sessioninterfaces.Shared_Methods.ConvertEncodedManObjNameToNormal(clientProxy.ManagedObjectName));
                temp.WriteToSM(subscriptSM.SM_SubscribeStatus_VAlUE_Run);
        }

        public string GetSubscriptionDataPath(IChangeReporterProviderClientProxy clientProxy)
        {
            // Unlike the session methods, this passes the managed object name without normalizing
            // it.
            return sessioninterfaces.Shared_Methods.GetProviderSubscriptionFilePath(clientProxy.ManagedObjectName, (sessioninterfaces.eSessionProvider)(registryProviderID));
        }

        public Icon GetIcon(IconSize iconSize)
        {
            Icon retIcon = ProviderResource.ProviderIcon;
            // Only the sizes 16, 24 and 36 are matched. Any other value, such as 32, falls to the
            // default case and returns the small icon.
            switch ((int)iconSize)
            {
                case 16:
                    retIcon = ProviderResource.ProviderIcon;
                    break;
                case 24:
                    retIcon = ProviderResource.ProviderIconMiddle;
                    break;
                case 36:
                    retIcon = ProviderResource.ProviderIconLarge;
                    break;
                default:
                    retIcon = ProviderResource.ProviderIcon;
                    break;
            }
            return retIcon;
        }

        /// <summary>
        /// This is an explicit interface implementation, so it can only be reached through an
        /// IChangeReporterWebPresenter reference.
        /// </summary>
        string IChangeReporterWebPresenter.WebCode
        {
            get { return ADCRLib.ResourceEx.Gpcr; }
        }



        #region ISessionImportFeature Members

        public bool GetDatabaseImportFeatureState(IChangeReporterProviderClientProxy clientProxy)
        {
            // Reads the same registry flag as GetSessionImportState, so the two methods always
            // agree.
            return getSessionSetting(clientProxy, subscriptSM.DBImport_SessionEnable);
        }

        public void SetSessionImportDaysState(IChangeReporterProviderClientProxy clientProxy, int value)
        {
        }
        public bool GetSessionImportState(IChangeReporterProviderClientProxy clientProxy)
        {
            return getSessionSetting(clientProxy, subscriptSM.DBImport_SessionEnable);
        }

        public void SetSessionImportState(IChangeReporterProviderClientProxy clientProxy, bool value)
        {
            // Disabling import always clears the incremental flag. When import is being enabled,
            // the flag is cleared only if import was off before. The check reads the stored enable
            // flag before it is overwritten, which is why the enable flag is written last.
            if (value == false)
                setSessionSettings(clientProxy, subscriptSM.DBImport_SessionIncrement, false);
            else
                if (getSessionSetting(clientProxy, subscriptSM.DBImport_SessionEnable) == false)
                    setSessionSettings(clientProxy, subscriptSM.DBImport_SessionIncrement, false);
            setSessionSettings(clientProxy, subscriptSM.DBImport_SessionEnable, value);
        }

        public System.Windows.Forms.UserControl GetSessionImporterControl(IChangeReporterProviderClientProxy clientProxy)
        {
            var sessionImporterController = new SessionImporterController(clientProxy);
            return sessionImporterController.GetSessionImporterUserControl();
        }

        public bool GetSessionIncrementalUpdate(IChangeReporterProviderClientProxy clientProxy)
        {
            return false;
        }

        public void SetSessionIncrementalUpdate(IChangeReporterProviderClientProxy clientProxy, bool value)
        {
        }

        private bool getSessionSetting(IChangeReporterProviderClientProxy clientProxy, string setting)
        {
            bool retVal = false;
            // Path.Combine puts a directory separator between the two parts. For example, product
            // code "P" and object "dom" give "P\dom" on Windows.
            string path = System.IO.Path.Combine(ProductCode, clientProxy.ManagedObjectName);
            var regValue = EllaVanLib.DB_Utils.GetRegistryDBSetting(subscriptSM.DBImport_KeyPath, path, setting);

            // A missing value reads as false. A value Convert.ToBoolean cannot handle, such as the
            // string "1", throws; the exception is caught and the result is also false.
            if (regValue != null)
            {
                try
                {
                    retVal = Convert.ToBoolean(regValue);
                }
                catch
                {
                    retVal = false;
                }
            }

            return retVal;
        }

        private void setSessionSettings(IChangeReporterProviderClientProxy clientProxy, string setting, bool value)
        {
            // Converts true to 1 and false to 0, so flags are stored as integers.
            // getSessionSetting reads any non-zero integer back as true.
            setSessionSettings(clientProxy, setting, Convert.ToInt32(value));
        }

        private void setSessionSettings(IChangeReporterProviderClientProxy clientProxy, string setting, int value)
        {
            string path = System.IO.Path.Combine(ProductCode, clientProxy.ManagedObjectName);

            // The key path and the per-object path are built exactly as in getSessionSetting, so
            // reads and writes address the same entry.
            EllaVanLib.DB_Utils.SetRegistryDBSetting(subscriptSM.DBImport_KeyPath, path, setting, Convert.ToInt32(value));
        }

        #endregion

        #region [ IProductVersion ]
        /// <summary>
        /// Every version property below forwards to this one instance.
        /// </summary>
        EllaVan.Shared.ChangeReporterProvider.ProductVersionImpl ver = new ProductVersionImpl();
        public int MajorVersion
        { get { return ver.MajorVersion; } }
        public int MinorVersion
        { get { return ver.MinorVersion; } }
        public int EMCMajorVersion
        { get { return ver.EMCMajorVersion; } }
        public int EMCMinorVersion
        { get { return ver.EMCMinorVersion; } }
        #endregion [ IProductVersion ]

        EllaVanLib.TaskScheduler.Task IChangeReporterProvider.ScheduleTask(IChangeReporterProviderClientProxy clientProxy)
        {
            // Forwards the explicit interface member to the base controller's ScheduleTask, which
            // uses the overridden trigger, task name and engine path above.
            return base.ScheduleTask(clientProxy);
        }
    }
}
