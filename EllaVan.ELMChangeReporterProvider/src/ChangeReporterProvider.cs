/*
 * Connects one provider type to a change reporter host by answering its type, product, version and
 * UI queries and by managing per-object data and scheduled tasks. Schedule task updates are not
 * applied on the caller's thread: UpdateScheduleTask queues the client proxy, and a background
 * worker drains the queue. For each proxy, that worker enables or disables the matching task, runs
 * the base class update, and then refreshes or starts the syslog service.
 * InitializeSessionProvider must run before DeleteSession, because it creates the session provider
 * that DeleteSession uses. Release deletes an object's session data, folders and registry subtree
 * before touching the syslog service the same way.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;
using System.Drawing;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Xml.Serialization;
using System.IO;
using Microsoft.Win32;
using EllaVan.ChangeReporterConfigurator;
using EllaVan.ChangeReporterProviderInterfaces;
using EllaVanLib;
using Ellavan.ADA.Common.AgentsHelper; // EllaVanLib.AgentsHelper's ServiceHelper stands in 011 under this name
using EllaVanLib.SharedMemory;
using EllaVanLib.WizardFramework;
using EllaVanLib.TaskScheduler;
using ELMLib;
using EllaVan.ELMChangeReporterProvider.Forms;
using EllaVan.ChangeReporterSnapIn;
using sessioninterfaces;
// using ScheduleTaskSchema;  (names nothing the file uses; the assembly is not in the tree)
using SyslogLib;
using System.ServiceProcess;
using sessioninterfaces.ComputerCollectionTypes;
using EllaVan.ComputerCollectionCRProviderType;
// The provider's shared source (090's copy is linked in) and the empty quick report page of ADCRLib.
using EllaVan.Shared.ChangeReporterProvider;
using QuickReportUserControl = ADCRLib.QuickReportUserControl;

namespace EllaVan.ELMChangeReporterProvider
{
    /// <summary>
    /// Most interface members are thin wrappers over resource strings, registry reads or
    /// configurator round trips, while the schedule task work is handed to the base controller.
    /// </summary>
    public class ChangeReporterProvider: ProviderScheduleTaskController<ScheduleTaskCommandLineCreator>, IChangeReporterSQLRetensionProvider<EllaVan.ChangeReporterConfigurator.SQLRetensionSettings>, IChangeReporterAgentsProvider,
                                          IChangeReporterProvidedInfo, IChangeReporterProvider, IChangeReporterProviderInterfaces, IChangeReporterProviderInterfaces2, IChangeReporterProviderRunable, IChangeReporterProviderType, IChangeReporterSubscriptionProvider, ICustomizableSyslogPlatforms, ILicensedItemsCounter, IProductVersion, IChangeReporterProviderLicInfo
    {
        private readonly Icon _providerTypeIcon = ProviderResources.ProviderTypeIcon();
        private Guid _providerTypeGUID = ManagedObjectGUID.ComputerCollectionGuid;
        private readonly string _entityTypeName = ProviderResources.EntityTypeName();
        private string _entityTypeDescription = ComputerCollectionCRProviderType.SharedRecources.ComputerCollectionDescription;
        private readonly string _providerDescription = ProviderResources.ProviderDescription();
        private readonly string _providerDisplayName = ProviderResources.ProviderDisplayName();
        private readonly Icon _providerIcon = ProviderResources.ProviderIcon();
        private readonly string _providerName = ProviderResources.ProviderName();
        private string _dataPathToBeRemoved = string.Empty;
        /// <summary>
        /// Built in the constructor with this instance, and returned by the explicit
        /// IChangeReporterProviderInterfaces2 properties.
        /// </summary>
        private readonly ChangeReporterProvider2 _provider2;
        /// <summary>
        /// Static, so every instance shares one descriptor list, filled once by
        /// InitDescriptorsList.
        /// </summary>
        private static List<IManagedObjectTypeDescriptor> _descriptors = new List<IManagedObjectTypeDescriptor>();
        /// <summary>
        /// Set only by InitializeSessionProvider and reused by DeleteSession; it stays null until
        /// the first initialization.
        /// </summary>
        private IChangeReporterSessionProvider _sessionProvider;
        /// <summary>
        /// Filled by UpdateScheduleTask and drained by ProcessProxyQueue on another thread, so both
        /// lock on the queue object itself.
        /// </summary>
        private Queue<IChangeReporterProviderClientProxy> _proxyQueue = new Queue<IChangeReporterProviderClientProxy>();
        /// <summary>
        /// Runs ProcessProxyQueue; it is started either by UpdateScheduleTask or by the polling
        /// worker below.
        /// </summary>
        private BackgroundWorker _providerBW = new BackgroundWorker();
        /// <summary>
        /// Runs an endless polling loop for the life of the process and never completes.
        /// </summary>
        private BackgroundWorker _procesQueueBW = new BackgroundWorker();
        private readonly int _emcMajorVersion = EMCVersionConstants.MajorVersion;
        private readonly int _emcMinorVersion = EMCVersionConstants.MinorVersion;
        /// <summary>
        /// Cache filled on first use by GetCurrentVersion.
        /// </summary>
        private Version _currentVersion = null;

        public ChangeReporterProvider()
        {
            // Runs first, so the shared descriptor list exists before any caller can read
            // ManagedObjectTypeDescriptors.
            InitDescriptorsList();
            _provider2 = new ChangeReporterProvider2(this);
            _providerBW.DoWork += new DoWorkEventHandler(ProcessProxyQueue);
            _procesQueueBW.DoWork += (e,s)=> 
            {
                // Every 100 ms, checks for queued proxies while the drain worker is idle. This
                // restarts draining if an item was queued just as the worker was finishing, or if
                // the worker stopped early.
                while(true)
                {
                    if (_proxyQueue.Count > 0 && (_providerBW.IsBusy == false))
                        _providerBW.RunWorkerAsync();
                    else
                        System.Threading.Thread.Sleep(100);
                }
            };
            // Starts polling at once, so queued updates get processed even when nobody calls
            // RunWorkerAsync on the drain worker.
            _procesQueueBW.RunWorkerAsync();
        }
        
        /// <summary>
        /// Processes queued proxies one at a time: it syncs the task's disabled flag with the ELM
        /// configuration, applies the base schedule update, then brings the syslog service in line
        /// with the shared discovery settings.
        /// </summary>
        private void ProcessProxyQueue(object sender, DoWorkEventArgs e)
        {
            while (_proxyQueue.Count > 0)
            {
                IChangeReporterProviderClientProxy proxy = null;

                // The count is checked again under the lock, because UpdateScheduleTask may change
                // the queue between the loop test and this point.
                lock (_proxyQueue)
                {
                    if (_proxyQueue.Count > 0)
                        proxy = _proxyQueue.Dequeue();
                    else
                        break;
                }
                ELMConfigurator elmconfigurator = new ELMConfigurator();
                elmconfigurator.Load(proxy.ProviderConfiguration);

                // A single retry after one second covers a task that is not yet visible at the
                // first lookup; a task still missing is only logged.
                Task t = this.ProviderTask(this.ProviderTaskName(proxy));
                if (t == null)
                {
                    System.Threading.Thread.Sleep(1000);
                    t = this.ProviderTask(this.ProviderTaskName(proxy));
                }

                if (t != null)
                {
                    // Clears or sets only the disabled bit and keeps the other flags. For example,
                    // with EnableProvider true, Flags & ~DISABLED turns the bit off; with it
                    // false, Flags | DISABLED turns it on.
                    t.Flags = (elmconfigurator.Configuration.EnableProvider) ? t.Flags & ~TaskFlags.TASK_FLAG_DISABLED : t.Flags | TaskFlags.TASK_FLAG_DISABLED;
                    this.SaveTask(t);
                }
                else
                    Trace.TraceWarning("Schedule task was not found: " + this.ProviderTaskName(proxy));

                EllaVan.ChangeReporterConfigurator.ChangeReporterConfigurator configurator = (EllaVan.ChangeReporterConfigurator.ChangeReporterConfigurator)proxy.ChangeReporterConfigurator;
                // Calls the base implementation directly, because the override in this class would
                // only queue the proxy again.
                base.UpdateScheduleTask(proxy);
                ComputerCollectionConfigurator cconfigurator = new ComputerCollectionConfigurator();
                // The cast assumes every queued proxy is a ProviderReference; any other type
                // throws InvalidCastException here and ends this worker run.
                cconfigurator.Load(((ProviderReference)proxy).ManagedObject.SharedProviderConfiguration);

                ServiceHelper helper = new ServiceHelper(Environment.MachineName, "EllaVan_Syslog");
                // When syslog is already running, its settings are refreshed and the loop exits.
                // Any remaining queued proxies wait for the polling worker to start another run.
                if (helper.ServiceStatus == ServiceControllerStatus.Running)
                {
                    elm_lib.UpdateSyslogService();
                    Trace.TraceInformation("Syslog Service was already running. ");
                    break;
                }

                // Reached only when the service is not running; it starts the service if a
                // discovered object uses a syslog platform.
                AddNewObjectOption(cconfigurator.Configuration.DiscoverySharedObjects);
            }
        }

        public Guid ManagedObjectTypeGUID
        {
            get
            {
                return _providerTypeGUID;
            }
        }

        public string ManagedObjectTypeName
        {
            get
            {
                return _entityTypeName;
            }
        }

        public Icon ManagedObjectTypeIcon
        {
            get
            {
                return _providerTypeIcon;
            }
        }

        public string ManagedObjectTypeProviderDescription
        {
            get
            {
                return _entityTypeDescription;
            }
        }

        public string ProviderRulesFolderPath
        {
            get
            {
                // The install path comes from the registry, through GetProviderInstallPath, on
                // every read.
                return GetProviderInstallPath() + @"\ELMRules";
            }
        }

        public string[] ProviderTaskStatusDescription
        {
            get
            {
                // Same two captions as ProviderTaskDescription, in the same order: queued first,
                // then in progress.
                return new string[2] { "Task queued, waiting for next log data", "Task is in progress, processing log file data..." };
            }
        }

        /// <summary>
        /// Changes one setting by deserializing, editing and reserializing the configuration. If
        /// the Save result were not written back to the proxy, the change would be lost.
        /// </summary>
        public void UseAgents(IChangeReporterProviderClientProxy clientProxy, bool useAgents)
        {
            ELMConfigurator configurator = new ELMConfigurator();
            configurator.Load(clientProxy.ProviderConfiguration);
            configurator.Configuration.UseAgents = useAgents;
            clientProxy.ProviderConfiguration = configurator.Save();
        }

        public void DeleteSession(IChangeReporterProviderClientProxy proxy, IChangeReporterSession session)
        {
            string managedObjectName = proxy.ManagedObjectName;
            // Passes null as the data path, unlike the calls in InitializeSessionProvider; throws
            // NullReferenceException if InitializeSessionProvider has not run yet.
            _sessionProvider.DeleteSession(null, managedObjectName, session);
        }

        public Type FormType
        {
           get
           {
               return typeof(ELMUserControl);
           }
        }

        public Type ViewType
        {
            get
            {
                return typeof(ProviderFormView);
            }
        }

        public List<WizardPage> WizardPages(WizardSheet wizard, IChangeReporterProviderClientProxy clientProxy)
        {
            // The pages appear in this order: mail recipients, provider settings, archiving
            // filters. Each one gets this provider so it can call back into it.
            return new List<WizardPage>(new WizardPage[] { new MailRecipientsWizardPage(wizard, clientProxy, this),
                                                            new ProviderWizardPage(wizard, clientProxy, this),
                                                            new ArchivingFiltersWizardPage(wizard, clientProxy, this)});
        }

        public string ProviderConfigStringRepresentation(IChangeReporterProviderClientProxy clientProxy)
        {
            ELMConfigurator configurator = new ELMConfigurator();
            configurator.Load(clientProxy.ProviderConfiguration);
            // An empty or null representation is shown as the word "empty" rather than a blank
            // string.
            return string.Format("{0}",
                                  (string.IsNullOrEmpty(configurator.Configuration.ConfigStringRepresentation)) ? "empty" : configurator.Configuration.ConfigStringRepresentation);
        }

        /// <summary>
        /// Returns at once: the proxy is queued and applied later by ProcessProxyQueue on a
        /// background thread.
        /// </summary>
        public override void  UpdateScheduleTask(IChangeReporterProviderClientProxy clientProxy)
        {
            lock (_proxyQueue)
            {
                _proxyQueue.Enqueue(clientProxy);
            }
            // Starts draining only when the worker is idle, because calling RunWorkerAsync on a
            // busy worker throws; an item missed here is picked up by the polling loop.
            if(!_providerBW.IsBusy)
                _providerBW.RunWorkerAsync();
        }

        public IChangeReporterSessionProvider InitializeSessionProvider(IChangeReporterProviderClientProxy clientProxy)
        {
            _dataPathToBeRemoved = clientProxy.ManagedObjectName;
            string storeDataPath = ((EllaVan.ChangeReporterConfigurator.ChangeReporterConfigurator)clientProxy.ChangeReporterConfigurator).Configuration.Settings.RepositorySettings.StoreDataPath;
            int storeDays = ((EllaVan.ChangeReporterConfigurator.ChangeReporterConfigurator)clientProxy.ChangeReporterConfigurator).Configuration.Settings.RepositorySettings.SessionRetension;
            // Retention cutoff: with SessionRetension 14, the cutoff is 14 days before now, so a
            // session generated 15 days ago is deleted and one from 13 days ago stays. A value of
            // 0 makes the cutoff the current moment.
            DateTime retentionDate = DateTime.Now.AddDays((double)(storeDays * (-1)));
            
            // Replaces any earlier session provider, so DeleteSession always works on the most
            // recently initialized object.
            _sessionProvider = new SessionProvider();
            _sessionProvider.Initialize(storeDataPath, clientProxy.ManagedObjectName, eSessionProvider.StatesSessionProvider);

            // The outdated sessions are collected first and deleted in a second pass, so the
            // Sessions list is not changed while it is being searched.
            List<IChangeReporterSession> outdatedSessions = _sessionProvider.Sessions.FindAll(delegate(IChangeReporterSession session) {
                return session.DateTimeGenerated < retentionDate;
            });

            foreach (IChangeReporterSession session in outdatedSessions)
            {
                _sessionProvider.DeleteSession(storeDataPath, clientProxy.ManagedObjectName, session);
            }
            return _sessionProvider;
        }

        public IChangeReporterSessionReportRunner InitializeSessionReportRunner(IChangeReporterProviderClientProxy clientProxy)
        {
            // This provider has no session report runner; callers receive null.
            return null;
        }

        public List<IManagedObjectTypeDescriptor> ManagedObjectTypeDescriptors
        {
            get
            {
                // Returns the shared static list itself, so changes made by a caller affect every
                // instance.
                return _descriptors;
            }
        }

        public UserControl SessionControl
        {
            get
            {
                // Each read builds a new control instance.
                return new SessionUserControl();
            }
        }
        public UserControl QuickReportControl
        {
            get 
            {
                // Alias for the ADCRLib control; each read builds a new control instance.
                return new QuickReportUserControl();
            }
        }

        public string[] ProviderTaskDescription
        {
            get
            {
                return new string[2] { "Task queued, waiting for next log data", "Task is in progress, processing log file data..." };
            }
        }

        public string ProviderTaskPanelCaption
        {
            get 
            {
                return "Event Log Provider Schedule Task(s)";
            }
        }

        public string[] ProductCodes
        {
            get
            {
                // Split on commas without trimming: "A,B" gives "A" and "B", but "A, B" gives "A"
                // and " B".
                return ProviderInfo.ProductCodes().Split(new char[] { ',' });
            }
        }

        public string ProductName
        {
            get
            {
                return ProviderInfo.ProductName();
            }
        }

        public int DB_productCode
        {
            get
            {
                // int.Parse throws FormatException if the stored code is not numeric; DBversion
                // below works the same way.
                return int.Parse(ProviderInfo.DbProductCode());
            }
        }

        public string ProductCode
        {
            get
            {
                return ProviderInfo.ProductCode();
            }
        }

        public int DBversion
        {
            get
            {
                return int.Parse(ProviderInfo.DbVersion());
            }
        }

        public object ExternalValue
        {
            get
            {
                // Every read throws; callers must not read this property.
                throw new Exception("External value is not supported");
            }
        }

        public string DBScriptName
        {
            get
            {
                return ProviderInfo.DbScriptName();
            }
        }

        /// <summary>
        /// Teardown for one managed object, in this order: session data, States folder, ELMRules
        /// folder, syslog filter folder, registry subtree, then the syslog service. Each deletion
        /// has its own catch, so one failure is logged and the remaining steps still run.
        /// </summary>
        public void Release(IChangeReporterProviderClientProxy clientProxy)
        {
            Trace.TraceInformation("Removing data for " + clientProxy.ManagedObjectName);
            string storeDataPath = ((EllaVan.ChangeReporterConfigurator.ChangeReporterConfigurator)clientProxy.ChangeReporterConfigurator).Configuration.Settings.RepositorySettings.StoreDataPath;
            string providerInstallPath = GetProviderInstallPath();
            Trace.TraceInformation("Removing stored Data Path:" + storeDataPath);
            Trace.TraceInformation("Provider Path:" + providerInstallPath);
            //remove session data
            SessionProvider sessionProvider = new SessionProvider();
            sessionProvider.Clear(storeDataPath, clientProxy.ManagedObjectName);
            Trace.TraceInformation("Session data was removed");
            //remove states folder
            string folderToRemove = Path.Combine(providerInstallPath, @"States");
            folderToRemove = Path.Combine(folderToRemove, clientProxy.ManagedObjectName);
            try
            {
                // There is no existence check here, so a missing folder raises an exception that
                // is logged as a warning.
                Directory.Delete(folderToRemove, true);
            }
            catch (Exception ex)
            {
                Trace.TraceWarning("Directory delete error: " + ex);
            }
            Trace.TraceInformation("States directory has been removed");
            //remove rules folder
            folderToRemove = Path.Combine(providerInstallPath, @"ELMRules");
            folderToRemove = Path.Combine(folderToRemove, clientProxy.ManagedObjectName);
            try
            {
                Directory.Delete(folderToRemove, true);
            }
            catch (Exception ex)
            {
                Trace.TraceWarning("Directory delete error: " + ex);
            }
            Trace.TraceInformation("ELMRules directory has been removed");
            //remove syslog settings file dir
            //syslog filters folder
            RegistryKey sqkey;
            // The syslog folder is the registry path read here, combined with the managed object
            // name.
            string syslog_path = (string)RegistryKeys.ReadKey(ELMLib.ELMConfigurator.PATH_SYSLOG_PATH, @"Software\EllaVan\Syslog Service\Settings - Advanced");
            folderToRemove = Path.Combine(syslog_path, clientProxy.ManagedObjectName);
            try
            {
                // Checks existence first, so a missing filter folder is skipped without a warning.
                if (Directory.Exists(folderToRemove))
                    Directory.Delete(folderToRemove, true);
            }
            catch (Exception ex)
            {
                Trace.TraceWarning("Directory delete error: " + ex);
            }
            Trace.TraceInformation("Syslog Filters Path has been removed ");

            try //remove temp path
            {
                // Removes the registry subtree named after the managed object under the database
                // path key. A null key skips the removal.
                sqkey = DB_Utils.GetWorkedRegistryKey(RegistryPaths.DatabasePath, string.Empty, true);
                if(sqkey != null)
                    sqkey.DeleteSubKeyTree(clientProxy.ManagedObjectName);
            }
            catch (Exception ex)
            {
                Trace.TraceWarning("Remove Temp directory error: " + ex);
            }
            Trace.TraceInformation("Temp directory has been removed "); 
            ComputerCollectionConfigurator cconfigurator = new ComputerCollectionConfigurator();
            cconfigurator.Load(((ProviderReference)clientProxy).ManagedObject.SharedProviderConfiguration);
            ServiceHelper helper = new ServiceHelper(Environment.MachineName, "EllaVan_Syslog");
            // Same ending as ProcessProxyQueue: refresh a running syslog service, otherwise
            // possibly start it from the discovery settings.
            if (helper.ServiceStatus == ServiceControllerStatus.Running)
            {
                elm_lib.UpdateSyslogService();
                Trace.TraceInformation("Syslog Service was already running. ");
                return;
            }

            AddNewObjectOption(cconfigurator.Configuration.DiscoverySharedObjects);
        }

        public void Update(IChangeReporterProviderClientProxy clientProxy, EventArgs e)
        {
            // Guards the ProviderReference cast and the ManagedObject access below; such proxies
            // are logged and ignored.
            if (!(clientProxy is ProviderReference) || (((ProviderReference)clientProxy).ManagedObject == null))
            {
                Trace.TraceWarning("cast exception, clientProxy is not of ProviderReference");  
                return;
            }
            // The event args must be UpdateEventArgs, otherwise this cast throws
            // InvalidCastException.
            UpdateEventArgs args = (UpdateEventArgs)e;
            ComputerCollectionConfigurator cconfigurator = new ComputerCollectionConfigurator();
            cconfigurator.Load(((ProviderReference)clientProxy).ManagedObject.SharedProviderConfiguration);
            if (args.UpdateActionReference == UpdateActionReference.DisableEntityType)
            {
                ChangeScheduleTaskState(clientProxy, false);
            }

            // Only enabling also checks whether the syslog service needs starting; disabling
            // leaves the service alone.
            if (args.UpdateActionReference == UpdateActionReference.EnableEntityType)
            {
                ChangeScheduleTaskState(clientProxy, true);
                AddNewObjectOption(cconfigurator.Configuration.DiscoverySharedObjects);
            }
            ELMConfigurator elmconfigurator = new ELMConfigurator();
            elmconfigurator.Load(clientProxy.ProviderConfiguration);
            // Loads and saves the configuration unchanged, then calls Update so the proxy stores
            // it in the form ELMConfigurator.Save produces.
            clientProxy.ProviderConfiguration = elmconfigurator.Save();
            clientProxy.Update();
        }

        /// <summary>
        /// Starts the syslog service the first time it finds a syslog-platform entry while the
        /// service is stopped, then stops looking.
        /// </summary>
        private void AddNewObjectOption(List<DiscoverySharedObject> options)
        {
            try
            {
                ServiceHelper helper = new ServiceHelper(Environment.MachineName, "EllaVan_Syslog");
                foreach (DiscoverySharedObject discovered in options)
                {
                    // The status is read again for each entry, so a start that failed on one entry
                    // can be retried on a later syslog entry.
                    if (discovered.Platform.IsSyslog && helper.ServiceStatus == ServiceControllerStatus.Stopped)
                    {
                        try
                        {
                            helper.RunService(false);
                            break;
                        }
                        catch (Exception e)
                        {
                            Trace.TraceError("ELM Provider could not run Syslog service: " + e.Message);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Also catches failures outside the loop, such as a null options list, which
                // foreach cannot enumerate.
                Trace.TraceError("Cannot create add options: {0}", e.Message);
            }
        }

        #region IChangeReporterProviderInterfaces Members

        public EllaVan.ChangeReporterProviderInterfaces.IChangeReporterProvider Provider
        {
            get { return this; }
        }

        public EllaVan.ChangeReporterProviderInterfaces.IChangeReporterProviderType ProviderType
        {
            get { return this; }
        }

        #endregion

        #region IChangeReporterProviderInterfaces2 Members

        /// <summary>
        /// Explicit implementation: the same property name returns this instance through
        /// IChangeReporterProviderInterfaces and the companion object through this interface.
        /// </summary>
        EllaVan.ChangeReporterProviderInterfaces.IChangeReporterProvider2 IChangeReporterProviderInterfaces2.Provider
        {
            get { return _provider2; }
        }

        EllaVan.ChangeReporterProviderInterfaces.IChangeReporterProviderType2 IChangeReporterProviderInterfaces2.ProviderType
        {
            get { return _provider2; }
        }

        #endregion

        #region IChangeReporterProviderRunable Members

        public void PrepareToRun(EllaVan.ChangeReporterProviderInterfaces.IChangeReporterProviderClientProxy clientProxy)
        {
            // The shared memory name is a fixed mapping key prefix plus the managed object name
            // converted from its encoded form, and true is written there.
            SharedMemoryClass sm = new SharedMemoryClass(Shared_Methods.FileMappingKeys.WINDOWS_LOG_FILE_STATE_DATA + Shared_Methods.ConvertEncodedManObjNameToNormal(clientProxy.ManagedObjectName));
            sm.WriteToSM(true);
        }

        public string ProviderName
        {
            get { return _providerName; }
        }

        public string ProviderDescription
        {
            get { return _providerDescription; }
        }

        public string ProviderDisplayName
        {
            get { return _providerDisplayName; }
        }

        public Icon ProviderIcon
        {
            get { return _providerIcon; }
        }

        #endregion

        #region IChangeReporterSQLRetensionProvider Members

        public EllaVan.ChangeReporterConfigurator.SQLRetensionSettings RetensionSettings(ChangeReporterProviderInterfaces.IChangeReporterProviderClientProxy clientProxy)
        {
            // Combines the provider name, not a filesystem root, with the object name; for
            // example, provider "P" and object "Obj" give "P\Obj".
            string storePath = Path.Combine(_providerName, clientProxy.ManagedObjectName);
            EllaVan.ChangeReporterConfigurator.SQLRetensionSettings prs = new EllaVan.ChangeReporterConfigurator.SQLRetensionSettings(storePath, "1433");
            prs.DefaultRetentionEnabled = true;
            // Retention is on by default with 14 days of storage.
            prs.DefaultStoreDays = 14;
            return prs;
        }

        #endregion

        #region IChangeReporterSubscriptionProvider Members

        public string GetSubscriptionDataPath(ChangeReporterProviderInterfaces.IChangeReporterProviderClientProxy clientProxy)
        {
            return Shared_Methods.GetProviderSubscriptionFilePath(clientProxy.ManagedObjectName, eSessionProvider.StatesSessionProvider);
        }

        #endregion

        #region ILicensedItemsCounter Members

        public LicensedItemsCounter ItemsCounter
        {
            get
            {
                // Each read wraps the library's count function in a new counter object.
                return new LicensedItemsCounter(ELMLib.funcs.GetLicensedItemsCount);
            }
        }

        #endregion

        protected override string ProviderTaskName(IChangeReporterProviderClientProxy clientProxy)
        {
            // Builds "ELM" plus the console name, then "_(Management_Console_" plus the object
            // name and ")". For example, console "C" and object "Srv" give
            // "ELMC_(Management_Console_Srv)". ProcessProxyQueue looks tasks up by this name.
            string task = String.Format(@"{0}_(Management_Console_{1})", @"ELM" + ConfigurationSettings.EllaVanManagamentConsoleName, clientProxy.ManagedObjectName);
            return task;
        }

        protected override string GetProviderEngineModulePath()
        {
            // The engine module path is derived from the same registry install path.
            return GetProviderInstallPath() + @"\ELMLib.dll";
        }

        protected override string GetProviderInstallPath()
        {
            // Opens the product key under HKLM on every call; nothing is cached.
            RegistryKey productRegistryKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\EllaVan\Event Log Manager");
            string installPath = (string)productRegistryKey.GetValue("InstallPath");
            return installPath;
        } 

        
        private void InitDescriptorsList()
        {
            // The list is static, so only the first instance constructed fills the shared list.
            if (_descriptors.Count > 0)
                return;
            // The descriptor is built from this instance's type fields and a fixed value of 30.
            _descriptors.Add(new IManagedObjectTypeDescriptor(_providerTypeGUID,
                                                              _entityTypeName,
                                                              _providerTypeIcon,
                                                              _entityTypeDescription,
                                                              30));
        }

        #region ICustomizableSyslogPlatforms Members

        public object GetSyslogNode(object configuration)
        {
            // The as cast yields null when the configuration is not a ChangeReporterConfiguration,
            // and that null is passed to NodeSyslog.
            return new NodeSyslog(configuration as ChangeReporterConfiguration);
        }

        public void UpdateOptions()
        {
            try
            {
                // Any registered channel with the same name is unregistered first, because
                // registering a second channel under a duplicate name throws.
                IpcChannel channel = new IpcChannel();
                IChannel[] channels = ChannelServices.RegisteredChannels;
                for (int i = 0; i <  channels.Length; i++)
                {
                    if(channels[i].ChannelName == channel.ChannelName)
                        ChannelServices.UnregisterChannel(channels[i]);
                }
                ChannelServices.RegisterChannel(channel, true);
                // GetObject returns a proxy without contacting the service, so connection failures
                // only surface on the UpdateOptions call below and are logged by the catch.
                ISyslogCommunication clientActivator = (ISyslogCommunication)Activator.GetObject(typeof(ISyslogCommunication), @"ipc://SyslogProvider/SyslogService");
                clientActivator.UpdateOptions();
            }
            catch (Exception e)
            {
                ELMLib.Tracer.TraceWarning(3, "Syslog service options update error: " + e.ToString());
            }
        }

        #endregion

        #region IProductVersion Members

        public int MajorVersion
        {
            get { return GetCurrentVersion().Major; }
        }

        public int MinorVersion
        {
            get { return GetCurrentVersion().Minor; }
        }

        public int EMCMajorVersion
        {
            get { return _emcMajorVersion; }
        }

        public int EMCMinorVersion
        {
            get { return _emcMinorVersion; }
        }

        #endregion

        private Version GetCurrentVersion()
        {
            if (_currentVersion != null)
                return _currentVersion;
            _currentVersion = Assembly.GetExecutingAssembly().GetName().Version;
            return _currentVersion;
        }

        #region IChangeReporterProvider Members


        /// <summary>
        /// Explicit interface member that simply forwards to the base controller's ScheduleTask.
        /// </summary>
        EllaVanLib.TaskScheduler.Task IChangeReporterProvider.ScheduleTask(EllaVan.ChangeReporterProviderInterfaces.IChangeReporterProviderClientProxy e)
        {
            return base.ScheduleTask(e);
        }

        #endregion
    }
}
