using EllaVan.ChangeReporterConfigurator;
using EllaVan.ChangeReporterProviderInterfaces;
using EllaVan.Shared.ChangeReporterProvider;
using EllaVanLib;
using EllaVanLib.ImageTools;
using EllaVanLib.SharedMemory;
using EllaVanLib.WizardFramework;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using sessioninterfaces;
using ADCRLib;
using EllaVanLib.TaskScheduler;


namespace EllaVan.ExchangeChangeReporterProvider
{
    partial class ChangeReporterProvider : ProviderScheduleTaskController<ScheduleTaskAdapter>, IChangeReporterIconPresenter, IChangeReporterProvider, IChangeReporterProviderInterfaces, IChangeReporterProviderRunable, IChangeReporterProviderType, IChangeReporterSubscriptionProvider, IChangeReporterWebPresenter, IProductVersion, IChangeReporterProviderLicInfo
    {
        public List<WizardPage> WizardPages(WizardSheet wizard, IChangeReporterProviderClientProxy clientProxy)
        {
            List<WizardPage> retVal = new List<WizardPage>();
            retVal.Add(new ProviderWizardPage(wizard, clientProxy));
            return retVal;
        }

        public void Update(IChangeReporterProviderClientProxy clientProxy, EventArgs e)
        {
            // A null or non-UpdateEventArgs argument makes argsEx null, and the next line then
            // throws NullReferenceException.
            UpdateEventArgs argsEx = e as UpdateEventArgs;
            if (argsEx.UpdateActionReference == UpdateActionReference.SiteDeleted)
            {
               SetProviderDiselected  (clientProxy);
            }
        }

        /// <summary>
        /// The configuration with EnableProvider set to false is written back to the proxy before
        /// UpdateScheduleTask is called with that same proxy.
        /// </summary>
        private void SetProviderDiselected(IChangeReporterProviderClientProxy e)
        {
            EXCRConfigurator configurator = new EXCRConfigurator();
            configurator.Load(e.ProviderConfiguration);
            configurator.Configuration.EnableProvider = false;
            e.ProviderConfiguration = configurator.Save();
            UpdateScheduleTask(e);
        }

        protected override void SetProviderTrigger(IChangeReporterProviderClientProxy clientProxy, EllaVanLib.TaskScheduler.Task providerTask)
        {
            // Adds the real-time trigger only when the task has none, so any existing triggers are
            // left unchanged.
            if (providerTask.Triggers.Count == 0)
            {
                providerTask.Triggers.Clear();
                providerTask.Triggers.Add(EllaVanLib.AD_Utils.GetRealTimeTrigger());
            }
        }

        public string ProviderConfigStringRepresentation(IChangeReporterProviderClientProxy clientProxy)
        {
            EXCRConfigurator configurator = new EXCRConfigurator();
            configurator.Load(clientProxy.ProviderConfiguration);
            // A null or empty representation is replaced by the literal text "No info", quotes
            // included.
            return string.Format(Manager.ProviderConfig, string.IsNullOrEmpty(configurator.Configuration.ConfigStringRepresentation) ? "\"No info\"" : configurator.Configuration.ConfigStringRepresentation);
        }

        public string[] ProviderTaskDescription
        {
            get
            {
                string[] taskDescription = new string[] { Manager.TaskDescription1, Manager.TaskDescription2 };

                return taskDescription;
            }
        }

        public System.Windows.Forms.UserControl SessionControl
        {
            get
            {
                return new SessionUserControl();
            }
        }

        public System.Windows.Forms.UserControl QuickReportControl
        {
            get
            {
                return new QuickReportUserControl(); ;
            }
        }

        public void Release(IChangeReporterProviderClientProxy clientProxy)
        {
        }

        public string ProviderTaskPanelCaption
        {
            get
            {
                return Manager.ProviderTaskPanelCaption;
            }
        }

        protected override string ProviderTaskName(IChangeReporterProviderClientProxy clientProxy)
        {
            return string.Format(Manager.ProviderTaskName, clientProxy.ManagedObjectName);
        }

        protected override string GetProviderEngineModulePath()
        {
            // Plain concatenation with no separator added. An empty install path leaves only the
            // module name.
            return this.GetProviderInstallPath() + ResourceEx.EngineModule;
        }

        protected override string GetProviderInstallPath()
        {
            string installPath = string.Empty;
            object regInstallPathSetting = null;

            // Convert.ToString returns an empty string for null, and the catch also falls back to
            // empty. So a missing setting yields "" rather than an exception.
            regInstallPathSetting = EllaVanLib.DB_Utils.GetRegistryDBSetting(null, ResourceEx.Ecr, ResourceEx.Settings_RegInstallPath);

            try
            {
                installPath = Convert.ToString(regInstallPathSetting);
            }
            catch
            {
                installPath = string.Empty;
            }

            return installPath;
        }

        public IChangeReporterSessionProvider InitializeSessionProvider(IChangeReporterProviderClientProxy clientProxy)
        {
            // Replaces any earlier session provider. DeleteSession uses this field, so this method
            // must be called first or DeleteSession throws NullReferenceException.
            ReporterSessionProvider = new coll_sess();

            sessioninterfaces.eSessionProvider sessionType = sessioninterfaces.eSessionProvider.EXCR;
            // Both casts throw InvalidCastException if the proxy's configurator is not a
            // ChangeReporterConfigurator.
            string storageData = ((ChangeReporterConfigurator.ChangeReporterConfigurator)clientProxy.ChangeReporterConfigurator).Configuration.Settings.RepositorySettings.StoreDataPath;
            int daysForStorageData = ((ChangeReporterConfigurator.ChangeReporterConfigurator)clientProxy.ChangeReporterConfigurator).Configuration.Settings.RepositorySettings.SessionRetension;
            string managedObjectName = Shared_Methods.ConvertEncodedManObjNameToNormal(clientProxy.ManagedObjectName);

            ReporterSessionProvider.Initialize(storageData, managedObjectName, sessionType);

            // Retention cutoff. With 7 days, sessions generated more than 7×24 hours before now
            // are deleted. With 0, everything generated before this moment is deleted. A negative
            // value puts the cutoff in the future.
            DateTime date = DateTime.Now.AddDays(-daysForStorageData);
            // The sessions to delete are gathered into a separate list first, so the loop does not
            // enumerate Sessions while DeleteSession runs.
            List<IChangeReporterSession> sessionForDelete = ReporterSessionProvider.Sessions.FindAll(delegate(IChangeReporterSession session) { return session.DateTimeGenerated < date; });

            foreach (var itemForDelete in sessionForDelete)
            {
                ReporterSessionProvider.DeleteSession(storageData, managedObjectName, itemForDelete);
            }

            return ReporterSessionProvider;
        }

        public void DeleteSession(IChangeReporterProviderClientProxy clientProxy, IChangeReporterSession session)
        {
            string storageData = ((ChangeReporterConfigurator.ChangeReporterConfigurator)clientProxy.ChangeReporterConfigurator).Configuration.Settings.RepositorySettings.StoreDataPath;
            ReporterSessionProvider.DeleteSession(storageData, Shared_Methods.ConvertEncodedManObjNameToNormal(clientProxy.ManagedObjectName), session);
        }

        public IChangeReporterSessionReportRunner InitializeSessionReportRunner(IChangeReporterProviderClientProxy clientProxy)
        {
            ReporterSessionReportRunner = new report_create();
            return ReporterSessionReportRunner;
        }

        public List<IManagedObjectTypeDescriptor> ManagedObjectTypeDescriptors
        {
            get { return _managedObjectTypeGuids; }
        }

        public int MajorVersion
        {
            get { return _productVersion.MajorVersion; }
        }

        public int MinorVersion
        {
            get { return _productVersion.MinorVersion; }
        }

        public int DB_productCode
        {
            get { return Int32.Parse(Manager.DBProductCode); }
        }

        String IChangeReporterWebPresenter.WebCode
        {
            get { return ResourceEx.Ecr; }
        }

        public void PrepareToRun(IChangeReporterProviderClientProxy clientProxy)
        {
            // The shared-memory name is the token followed by the decoded managed object name,
            // giving one channel per managed object.
            SharedMemoryClass sm = new SharedMemoryClass(ADCR.Shared.ADCRLib.Constants.SM_TOKEN + Shared_Methods.ConvertEncodedManObjNameToNormal(clientProxy.ManagedObjectName));
            sm.WriteToSM(ADCR.Shared.ADCRLib.Constants.SM_CREATE);
        }

        public Icon GetIcon(EllaVanLib.ImageTools.IconSize iconSize)
        {
            // Sizes other than 16, 24 and 36 fall back to the small icon.
            Icon bestFit = Manager.SmallIcon;

            switch (iconSize)
            {
                case IconSize.Icon16:
                    bestFit = Manager.SmallIcon;
                    break;
                case IconSize.Icon24:
                    bestFit = Manager.MediumIcon;
                    break;
                case IconSize.Icon36:
                    bestFit = Manager.LargeIcon;
                    break;
                default:
                    bestFit = Manager.SmallIcon;
                    break;
            }

            return bestFit;
        }

        public string GetSubscriptionDataPath(IChangeReporterProviderClientProxy clientProxy)
        {
            return Shared_Methods.GetProviderSubscriptionFilePath(clientProxy.ManagedObjectName, sessioninterfaces.eSessionProvider.EXCR);
        }

        public object ExternalValue
        {
            // Always throws, whatever the state of the provider.
            get { throw new Exception("Combination of symbols ExternalValue is not valid for current API"); }
        }

        public int EMCMajorVersion
        {
            get { return _productVersion.EMCMajorVersion; }
        }

        public int EMCMinorVersion
        {
            get { return _productVersion.EMCMinorVersion; }
        }
        /// <summary>
        /// Explicit interface implementation that only forwards to the base controller's
        /// ScheduleTask.
        /// </summary>
        EllaVanLib.TaskScheduler.Task IChangeReporterProvider.ScheduleTask(IChangeReporterProviderClientProxy clientProxy)
        {
            return base.ScheduleTask(clientProxy);
        }
    }
}
