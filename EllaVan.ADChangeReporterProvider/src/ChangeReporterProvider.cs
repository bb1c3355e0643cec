using ADCRLib;
using ADCRLib.RealTime;
using ADCRLib.RealTime.Forms;
using ADCRLib.RealTime.RealTimeAlerts;
using EllaVan.ChangeReporterConfigurator;
using EllaVan.ChangeReporterProviderInterfaces;
using EllaVan.ChangeReporterRealTime;
using EllaVan.ChangeReporterRealTime.ProviderWizardPages;
using EllaVan.ChangeReporterRealTime.SnapInNodes;
using EllaVan.Shared.ChangeReporterProvider;
using EllaVanLib;
using EllaVanLib.ImageTools;
using EllaVanLib.SharedMemory;
using EllaVanLib.TaskScheduler;
using EllaVanLib.WizardFramework;
using sessioninterfaces;
using sessioninterfaces.RealTimeMethods;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.ManagementConsole;

namespace EllaVan.ADChangeReporterProvider
{
    public class ChangeReporterProvider : ProviderScheduleTaskController<ScheduleTaskAdapter>,
        IChangeReporterAgentsProvider,
        IChangeReporterIconPresenter,
        IChangeReporterProvider,
        IChangeReporterProviderInterfaces,
        IChangeReporterProviderNodeExporter,
        IChangeReporterProviderRunable,
        IChangeReporterProviderType,
        IChangeReporterRealTime,
        IChangeReporterSession2DBImporter,
        IChangeReporterSubscriptionProvider,
        IChangeReporterWebPresenter,
        IProductVersion,
        sessioninterfaces.IChangeReporterProviderLicInfo
    {
        private IChangeReporterProviderClientProxy provider;

        #region Variables

        private IChangeReporterSessionProvider session_provider;
        private IChangeReporterSessionReportRunner report_runner;
        private RulesWizardPage<ADCRAlertingFilter, CustomAlertTemplate> rw;

        #endregion

        #region Настройки провайдера

        //Имя провайдера
        private string m_ProviderName = Resource.ProviderName;
        //Отображаемое имя провайдера
        private string m_ProviderDispName = Resource.ProviderDisplayName;
        //Описание провайдера
        private string m_ProviderDescription = Resource.ProviderDescription;
        //Иконка провайдера
        private Icon m_ProviderIcon = Resource.ad_icon;

        //Порядок сортировки провайдера
        private int m_ProviderSortOrder = 10;
        //GUID объекта управления
        private Guid m_ManagedObjectTypeGUID = new Guid(ManagedObjectGUID.Domain);
        //Имя объекта управления
        private string m_ManagedObjectTypeName = Resource.ManObjName;
        //Иконка объекта управления
        private Icon m_ManagedObjectTypeIcon = Resource.class_icon;
        //Описание провайдера относительно объекта управления
        private string m_ManagedObjProviderDescription = Resource.ManObjProvDescription;
        /// <summary>
        /// Static, so every instance shares this list; only the first construction fills it
        /// through Initialize. The getter at ManagedObjectTypeDescriptors hands out this
        /// same list, not a copy.
        /// </summary>
        private static List<IManagedObjectTypeDescriptor> m_ManagedObjectTypeDescriptors = new List<IManagedObjectTypeDescriptor>();

        #endregion
        #region Настройки информации о продукте

        // путь установки продукта
        private static string _registryValueInstallPath = Resource.ProductInstallDir;
        private static string _registrySubKeyProvider = Resource.CurrentVersionRegEntry;
        // имя файла провайдера
        private static string _registryNameValueCompSpec = Resource.mon_name;
        private static string _registryValueMonitor = Resource.controller;

        #endregion


        private List<string> currentRulesNames = new List<string>();

        public ChangeReporterProvider()
        {
            Initialize();
        }

        private void Initialize()
        {
            if (m_ManagedObjectTypeDescriptors.Count > 0)
                return;
            m_ManagedObjectTypeDescriptors.Add(new IManagedObjectTypeDescriptor(m_ManagedObjectTypeGUID, m_ManagedObjectTypeName, m_ManagedObjectTypeIcon, m_ManagedObjProviderDescription, m_ProviderSortOrder));
        }

        #region IChangeReporterProvider

        private ProductVersionImpl version = new ProductVersionImpl();
        
        /// <summary>
        /// Реализация провайдера
        /// </summary>
        public IChangeReporterProvider Provider
        {
            // The class implements both roles itself, so both properties return this same
            // instance.
            get { return this; }
        }
        /// <summary>
        /// Описание типа провайдера
        /// </summary>
        public IChangeReporterProviderType ProviderType
        {
            get { return this; }
        }
        /// <summary>
        /// Наименование
        /// </summary>
        public string ProviderName
        {
            get { return m_ProviderName; }
        }
        /// <summary>
        /// Описание
        /// </summary>
        public string ProviderDescription
        {
            get { return m_ProviderDescription; }
        }

        protected override void SetProviderTrigger(IChangeReporterProviderClientProxy clientProxy, Task providerTask)
        {
            // Only a task with no triggers gets the real-time trigger. Triggers that already exist
            // are left untouched.
            if (providerTask.Triggers.Count == 0)
            {
                providerTask.Triggers.Clear();
                providerTask.Triggers.Add(AD_Utils.GetRealTimeTrigger());
            }
        }

        /// <summary>
        /// Отображаемое имя (Наименование для администратора)
        /// </summary>
        public string ProviderDisplayName
        {
            get { return m_ProviderDispName; }
        }
        /// <summary>
        /// Иконка (Иконка для администратора)
        /// </summary>
        public Icon ProviderIcon
        {
            get { return m_ProviderIcon; }
        }
        /// <summary>
        /// GUID типа объекта управления
        /// </summary>
        public Guid ManagedObjectTypeGUID
        {
            get { return m_ManagedObjectTypeGUID; }
        }
        /// <summary>
        /// Имя типа объекта управления
        /// </summary>
        public string ManagedObjectTypeName
        {
            get { return m_ManagedObjectTypeName; }
        }
        /// <summary>
        /// Иконка типа объекта управления
        /// </summary>
        public Icon ManagedObjectTypeIcon
        {
            get { return m_ManagedObjectTypeIcon; }
        }
        /// <summary>
        /// Описание провайдера относительно типа объекта
        /// </summary>
        public string ManagedObjectTypeProviderDescription
        {
            get { return m_ManagedObjProviderDescription; }
        }
        /// <summary>
        /// Если провайдер имеет небходимые данные для построения формы провайдера
        /// то функция должна вернуть тип реализации UserControl и View
        /// Возвращаемый контрол может затем вернул UserConntrol
        /// НЕОБХОДИМО отметить провайдера как IChangeReporterIconPresenter
        /// Интерфкйс IChangeReporterProviderClientProxy имеет свойства ProviderTreeView и ProviderTreeView доступ к которым даёт
        /// провайдеру управлять View из своего UserControl
        /// </summary>
        public Type FormType
        {
            get
            {
                return typeof(ADCRUserControl);
            }
        }
        public Type ViewType
        {
            get
            {
                return typeof(ProviderFormView);
            }
        }
        /// <summary>
        /// Создаёт набор WizardPage для настройки провайдера
        /// </summary>
        /// <param name="clientProxy">Прокси подключения провайдера</param>
        /// <returns>Набор страниц мастера настройки провайдера</returns>
        public List<WizardPage> WizardPages(WizardSheet wizard, IChangeReporterProviderClientProxy clientProxy)
        {
            // Kept for later calls such as GetDefaultRules and FilterEditor that take no proxy.
            provider = clientProxy;
            List<WizardPage> pages = new List<WizardPage>();

            // The new rules page is kept in rw, so rw holds only the page from the most recent
            // wizard.
            rw = new RulesWizardPage<ADCRAlertingFilter, CustomAlertTemplate>(wizard, clientProxy, new RulesNamesProcessor<ADCRAlertingFilter, CustomAlertTemplate>());

            pages.Add(new ProviderWizardPage(wizard, clientProxy));

            pages.Add(rw);

            return pages;
        }
        public string ProviderConfigStringRepresentation(IChangeReporterProviderClientProxy clientProxy)
        {
            var Provconf = new ADCRConfigurator();
            Provconf.Load(clientProxy.ProviderConfiguration);
            // An empty representation is replaced by the disabled-checkbox image name, so the
            // format always has a value for its first argument.
            var VChf = string.IsNullOrEmpty(Provconf.Configuration.ConfigStringRepresentation) ? "chkbox_disabled.png" : Provconf.Configuration.ConfigStringRepresentation;
            // Format arguments are, in order, the image or representation text, the plural alert
            // name and the rule list.
            return string.Format(Resource.ConfigurationStringRepresentation, VChf, MultipleAlertName.ToString(), GetRulesToString());
        }
        #endregion

        #region IChangeReporterProviderRunable Members

        /// <summary>
        /// Вернуть управления вывода информации о сессии
        /// </summary>
        public UserControl SessionControl
        {
            // Each access creates a new control, so callers own and dispose what they receive.
            get { return new SessionUserControl(); }
        }

        /// <summary>
        /// Вернуть управления вывода информации о запросах
        /// </summary>
        public UserControl QuickReportControl
        {
            // Each access creates a new control, so callers own and dispose what they receive.
            get { return new QuickReportUserControl(); }
        }

        #endregion

        #region IChangeReporterClearableProvider

        /// <summary>
        ///  Метод освобождает конфигурацию и объекты провайдера.
        /// </summary>
        /// <param name="clientProxy">Прокси подключения провайдера</param>
        public void Release(IChangeReporterProviderClientProxy clientProxy)
        {
            DeleteSubscriptionFile(clientProxy);
        }
        private void DeleteSubscriptionFile(IChangeReporterProviderClientProxy clientProxy)
        {
            string subscriptionPath = Shared_Methods.GetProviderSubscriptionFilePath(clientProxy.ManagedObjectName, eSessionProvider.AD);
            // Only the subscription file is removed on release. Configuration and sessions stay in
            // place.
            if (File.Exists(subscriptionPath))
                File.Delete(subscriptionPath);
        }
        #endregion

        #region IChangeReporterScheduleableProvider




        /// <summary>
        /// Каким образом вывести информацию о ошибки проведения аудита
        /// </summary>
        public string ProviderTaskPanelCaption
        {
            get { return Resource.LastAuditLog; }
        }

        /// <summary>
        /// Имя процесса для запуска аудита
        /// </summary>
        protected override string ProviderTaskName(IChangeReporterProviderClientProxy clientProxy)
        {
            string ProviderTaskName = string.Format(Resource.TaskNameFormat, clientProxy.ManagedObjectName);
            return ProviderTaskName;
        }

        /// <summary>
        /// Путь к модулю запуска провайдера
        /// </summary>
        /// <returns></returns>
        protected override string GetProviderEngineModulePath()
        {
            // Plain concatenation adds no separator. The separator has to come from the stored
            // install path or from the module name.
            return GetProviderInstallPath() + _registryValueMonitor;
        }

        /// <summary>
        /// Запрос пути запуска провайдера из реестра
        /// </summary>
        /// <returns></returns>
        protected override string GetProviderInstallPath()
        {
            string path = string.Empty;
            object o = null;
            // A missing value yields null, and Convert.ToString turns that into an empty string.
            // The catch covers any other conversion failure.
            o = DB_Utils.GetRegistryDBSetting(null, _registryValueInstallPath, _registrySubKeyProvider);
            try
            {
                path = Convert.ToString(o);
            }
            catch
            {
                path = string.Empty;
            }
            return path;
        }

        /// <summary>
        /// Обновление задачи провайдера (расписания)
        /// </summary>
        /// <param name="clientProxy"></param>
        public override void UpdateScheduleTask(IChangeReporterProviderClientProxy clientProxy)
        {
            var conf  = new ADCRConfigurator();
            conf.Load(clientProxy.ProviderConfiguration);
            var ch =
                                (EllaVan.ChangeReporterConfigurator.ChangeReporterConfigurator) clientProxy.ChangeReporterConfigurator;
            Task task = ProviderTask(ProviderTaskName(clientProxy));
            // The task is looked up again after a 5 ms pause until ProviderTask finds it. The
            // recursion has no bound, so this method returns only once the task exists.
            if (task == null)
            {
                Thread.Sleep(5);
                UpdateScheduleTask(clientProxy); return;
            }
            bool enableProvider = conf.Configuration.EnableProvider;
            // Only the Disabled bit is changed. All other task flags are kept as they were.
            task.Flags = enableProvider ? task.Flags & ~TaskFlags.Disabled : task.Flags | TaskFlags.Disabled;
            SaveTask(task);
            base.UpdateScheduleTask(clientProxy);
        }

        public void Update(IChangeReporterProviderClientProxy clientProxy, EventArgs e)
        {
            // The cast throws if e is not UpdateEventArgs. Actions other than enable and disable
            // do nothing.
            var action = (UpdateEventArgs)e;
            if (action.UpdateActionReference == UpdateActionReference.enable)
                CheckAuditInfo(clientProxy);
            if (action.UpdateActionReference == UpdateActionReference.disable)
                DisableProvider(clientProxy);
        }

        private void DisableProvider(IChangeReporterProviderClientProxy clientProxy)
        {
            var Provconf = new ADCRConfigurator();
            Provconf.Load(clientProxy.ProviderConfiguration);
            Provconf.Configuration.EnableProvider = false;
            clientProxy.ProviderConfiguration = Provconf.Save();
            // The configuration is saved with EnableProvider false before the schedule update, so
            // the base update works from the disabled state.
            base.UpdateScheduleTask(clientProxy);
        }
        private void CheckAuditInfo(IChangeReporterProviderClientProxy clientProxy)
        {
            var changeReporterConfigurator =
                            (EllaVan.ChangeReporterConfigurator.ChangeReporterConfigurator)clientProxy.
                                ChangeReporterConfigurator;
            // The encoded name is decoded before use in domain calls. Registry and subscription
            // paths keep the encoded form.
            var mo = Shared_Methods.ConvertEncodedManObjNameToNormal(clientProxy.ManagedObjectName);
            // The archiving period is counted in months and turned into days at 31 per month. For
            // example, 6 months gives 186 days, which the tombstone lifetime must reach.
            int exp = ((changeReporterConfigurator.Configuration.Settings.RepositorySettings.LongTermArchivingPeriod * 31));
            int tombstonelifetime = CommonSharedFunctions.GetTombStoneLifeTime(mo);
            // -1 means the lifetime could not be read. The user is then asked to apply exp without
            // a current value to compare against.
            if (tombstonelifetime == -1 || tombstonelifetime < exp)
            {
                string message;
                if (tombstonelifetime == -1)
                {
                    message = string.Format(MessageFormatter.TombStoneImpossibleToReadMsg, exp);
                }
                else
                {
                    message = string.Format(MessageFormatter.TombStoneMessage, tombstonelifetime, exp);
                }
                // The dialog is modal, so this check blocks the enable action until the user
                // answers.
                DialogResult res = MessageBox.Show(message, MessageFormatter.Message, MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                if (res == DialogResult.Yes)
                {
                    try
                    {
                        // Runs only after the user answers Yes. A failure is reported with the old
                        // lifetime and a hint to set it by hand, and is not rethrown.
                        CommonSharedFunctions.SetTombStoneLifeTime(exp, mo);
                    }
                    catch (Exception e)
                    {
                        string msg = string.Format(MessageFormatter.CouldNotSetNewExpirationValue, tombstonelifetime) + "Error:" + e.Message + MessageFormatter.SetTombstoneManually;
                        MessageBox.Show(msg, MessageFormatter.Message, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }

                }
            }
        }

        #endregion

        #region IChangeReporterSessionProvider

        public IChangeReporterSessionProvider InitializeSessionProvider(IChangeReporterProviderClientProxy clientProxy)
        {
            // Each call replaces session_provider. DeleteSession later works on whichever provider
            // was initialized last.
            session_provider = new coll_sess();
            eSessionProvider sessProvider = eSessionProvider.AD;
            var changeReporterConfigurator =
                (EllaVan.ChangeReporterConfigurator.ChangeReporterConfigurator) clientProxy.ChangeReporterConfigurator;
            string root = changeReporterConfigurator.Configuration.Settings.RepositorySettings.StoreDataPath;
            int expiration = changeReporterConfigurator.Configuration.Settings.RepositorySettings.SessionRetension;
            var mo = Shared_Methods.ConvertEncodedManObjNameToNormal(clientProxy.ManagedObjectName);
            session_provider.Initialize(root, mo, sessProvider);

            // SessionRetension is in days. With 30, every session generated more than 30 days
            // before now is deleted. With 0, every session generated before this moment is
            // deleted.
            DateTime expDate = DateTime.Now.AddDays(-expiration);
            // FindAll builds a separate list first, so the deletions below never change the
            // collection being iterated.
            List<IChangeReporterSession> foundsessions = session_provider.Sessions.FindAll(p => p.DateTimeGenerated < expDate);
            foreach (IChangeReporterSession foundsession in foundsessions)
            {
                session_provider.DeleteSession(root, mo, foundsession);
            }

            return session_provider;
        }

        public void DeleteSession(IChangeReporterProviderClientProxy clientProxy, IChangeReporterSession session)
        {
            var changeReporterConfigurator =
                        (EllaVan.ChangeReporterConfigurator.ChangeReporterConfigurator)clientProxy.ChangeReporterConfigurator;
            string root = changeReporterConfigurator.Configuration.Settings.RepositorySettings.StoreDataPath;
            // Needs InitializeSessionProvider to have run first, because session_provider is only
            // assigned there.
            session_provider.DeleteSession(root, Shared_Methods.ConvertEncodedManObjNameToNormal(clientProxy.ManagedObjectName), session);
        }

        #endregion

        #region IChangeReporterBasedOnSessionsProvider

        public IChangeReporterSessionReportRunner InitializeSessionReportRunner(IChangeReporterProviderClientProxy clientProxy)
        {
            report_runner = new report_create();
            return report_runner;
        }


        #endregion

        #region IChangeReporterIconPresenter

        /// <summary>
        /// Возвращает описание типов объектов для отображения
        /// </summary>
        public List<IManagedObjectTypeDescriptor> ManagedObjectTypeDescriptors
        {
            get { return m_ManagedObjectTypeDescriptors; }
        }

        #endregion

        #region IChangeReporterSubscriptionProvider

        /// <summary>
        /// Casts the provider field, so WizardPages or SnapInNodes must have set it first.
        /// </summary>
        private string MOName() { return ((ManagedObject)((ProviderReference)provider).ManagedObject).Name; }

        private ScopeNodeCollection GetProviderSnapInNodes(IChangeReporterProviderClientProxy2 provider)
        {
            ScopeNodeCollection col = new ScopeNodeCollection();
            ScopeNode node = CreateSnapInNode(provider);
            col.Add(node);
            return col;
        }

        public string[] ProductCodes
        {
            get
            {
                // Splits the comma-separated codes, trims them and upper-cases them. For example,
                // "ab, cd" gives "AB" and "CD".
                return Array.ConvertAll(Resource.ProductCodes.Split(','), x => x.Trim().ToUpper());
            }
        }

        public string ProductName
        {
            get
            {
                return Resource.ProductName;
            }
        }

        public string ProductCode
        {
            get
            {
                return Resource.ProductCode;
            }
        }
        ///licensing information
        public int DBversion
        {
            // int.Parse throws if the resource is not a whole number.
            get { return int.Parse(Resource.TargetDbVersion); }
        }

        public string DBScriptName
        {
            get { return Resource.DBScriptName; }
        }

        public object ExternalValue
        {
            // This getter always throws. The exception message comes from the resource.
            get { throw new Exception(Resource.SessionInterfacesLicenseImpl_ReturnPathToApplicationDatabase); }
        }

        public int DB_productCode
        {
            // int.Parse throws if the resource is not a whole number.
            get { return int.Parse(Resource.Product_code); }
        }

        public string[] ProviderTaskDescription
        {
            get 
            { 
                // Index 0 describes the audit task and index 1 the real-time task.
                string[] taskName = new string[2];

                taskName[0] = Resource.AuditTaskDescription;
                taskName[1] = Resource.RTTaskDescription;
                
                return taskName; 
            }
        }

        public string GetSubscriptionDataPath(IChangeReporterProviderClientProxy clientProxy) { return Shared_Methods.GetProviderSubscriptionFilePath(clientProxy.ManagedObjectName, eSessionProvider.AD); }

        public void UseAgents(IChangeReporterProviderClientProxy clientProxy, bool useAgents)
        {
            var Provconf = new ADCRConfigurator();
            Provconf.Load(clientProxy.ProviderConfiguration);
            Provconf.Configuration.UseAgents = useAgents;
            clientProxy.ProviderConfiguration = Provconf.Save();
        }


        public object SnapInNodes(IChangeReporterProviderClientProxy2 provider, object parentNode)
        {
            // Kept for later calls that rely on the provider field, such as MOName and
            // GetDefaultRules.
            this.provider = (IChangeReporterProviderClientProxy)provider;
            return GetProviderSnapInNodes(provider); ;
        }

        /// <summary>The exporter's form of SnapInNodes: the same nodes, with no parent.</summary>
        object IChangeReporterProviderNodeExporter.SnapInNodes(IChangeReporterProviderClientProxy2 provider)
        {
            return SnapInNodes(provider, null);
        }
        
        public object FilterEditor(IChangeReporterProviderClientProxy clientProxy)
        {
            string mo = Shared_Methods.ConvertEncodedManObjNameToNormal(clientProxy.ManagedObjectName);
            // The configurator comes from the provider field, not from clientProxy. SnapInNodes or
            // WizardPages must have run first. Alerting rules are stored in a fixed folder under
            // the repository data path.
            var configurator = (EllaVan.ChangeReporterConfigurator.ChangeReporterConfigurator)((ProviderReference)provider).ChangeReporterConfigurator;
            string root = configurator.Configuration.Settings.RepositorySettings.StoreDataPath;
            return new ADCRFilterEditor(mo, Path.Combine(root, ".ADCR_Alerting_Rules"));
        }

        public object AlertName
        {
            get { return ResourceEx.AlertName; }
        }
        public object MultipleAlertName
        {
            get { return ResourceEx.MultipleAlertName; }
        }


        public object FilterName
        {
            get { return ResourceEx.FilterName; }
        }

        public object MultipleFilterName
        {
            get { return ResourceEx.MultipleFilterName; }
        }

        public object TemplateEditor
        {
            // Each access creates a new editor instance.
            get { return new AlertTemplateEditor(); }
        }



        public object CurrentRulesNames
        {
            get { return currentRulesNames; }
            set
            {
                // The cast throws if value is not a List<string>. The list is stored as given, not
                // copied.
                currentRulesNames = (List<string>)value;
            }
        }

        public object ProviderRulesFolderPath(string MOName)
        {
            return RTMethods.GetRuleStorageFolder(eSessionProvider.AD, MOName);
        }

        public object DefaultRules
        {
            // The default rules are rebuilt on every access from the current provider
            // configuration.
            get { return GetDefaultRules(); }

        }


        #endregion

        #region Service Methods

        /// <summary>
        /// Builds one line per rule name, each prefixed with "- " and separated by new lines. For
        /// example, ["A", "B"] gives "- A" and "- B" on two lines. An empty list gives "No alerts".
        /// </summary>
        private string GetRulesToString()
        {
            if (currentRulesNames.Count > 0)
            {
                StringBuilder sb = new StringBuilder();
                bool firstname = true;
                foreach (string name in currentRulesNames)
                {
                    if (!firstname) { sb.Append(Environment.NewLine); }
                    else { firstname = false; }
                    sb.Append("- ");
                    sb.Append(name);
                }
                return sb.ToString();
            }
            else
                return "No alerts";
        }
        private List<string> GetAddresses(List<MailAddress> adrList)
        {
            List<string> result = new List<string>();
            foreach (MailAddress ma in adrList)
            {
                result.Add(ma.Mail);
            }
            return result;
        }
        private List<Rule<ADCRAlertingFilter, CustomAlertTemplate>> GetDefaultRules()
        {
            List<Rule<ADCRAlertingFilter, CustomAlertTemplate>> result = new List<Rule<ADCRAlertingFilter, CustomAlertTemplate>>();
            var Provconf = new ADCRConfigurator();
            // Reads the provider field, so the configuration used is the one from the last
            // WizardPages or SnapInNodes call. Each default rule gets the mail addresses from that
            // configuration.
            Provconf.Load(provider.ProviderConfiguration);
            var adresses = GetAddresses(Provconf.Configuration.MailAddresses);
            ADRulesManager manager = new ADRulesManager();

            result = manager.GetDefaultRulesCollection(adresses);

            return result;
        }

        private ScopeNode CreateSnapInNode(IChangeReporterProviderClientProxy2 provider)
        {
            ScopeNode result = new RulesRootNode<ADCRAlertingFilter, CustomAlertTemplate>((IChangeReporterProviderClientProxy)provider, new RulesNamesProcessor<ADCRAlertingFilter, CustomAlertTemplate>());
            return result;
        }

        public void PrepareToRun(IChangeReporterProviderClientProxy clientProxy)
        {
            // The segment name is the resource prefix plus the decoded managed object name, so
            // each managed object gets its own shared memory.
            SharedMemoryClass m_SharedMemory = new SharedMemoryClass(Resource.SMT_DATA_FILE +
                                                                         Shared_Methods.
                                                                             ConvertEncodedManObjNameToNormal(
                                                                                 clientProxy.ManagedObjectName));
            m_SharedMemory.WriteToSM(Resource.PREL_STATE);
        }
        #endregion

        #region Импорт данных в базу


        public bool GetDatabaseImportFeatureState(IChangeReporterProviderClientProxy clientProxy)
        {
            bool sessionImport = GetBooleanRegisterValue(clientProxy, Resource.SessionImportRTSwitchValueName);
            bool incrementalImport = GetBooleanRegisterValue(clientProxy, Resource.IncrementalUpdateRTSwitchValueName);
            // Database import counts as on when either session import or incremental update is
            // switched on.
            if (sessionImport)
                return true;
            return incrementalImport;
        }



        public void SetSessionImportDaysState(IChangeReporterProviderClientProxy clientProxy, int value)
        {
            SetIntRegisterValue(clientProxy, Resource.SessionImportDaysValueName, value);
        }

        public bool GetSessionImportState(IChangeReporterProviderClientProxy clientProxy)
        {
            return GetBooleanRegisterValue(clientProxy, Resource.SessionImportRTSwitchValueName);
        }

        public void SetSessionImportState(IChangeReporterProviderClientProxy clientProxy, bool value)
        {
            SetBooleanRegisterValue(clientProxy, Resource.SessionImportRTSwitchValueName, value);
        }

        public UserControl GetSessionImporterControl(IChangeReporterProviderClientProxy clientProxy)
        {
            SessionImporterController controller = new SessionImporterController(clientProxy);
            return controller.GetSessionImporterUserControl();
        }

        public bool GetSessionIncrementalUpdate(IChangeReporterProviderClientProxy clientProxy)
        {
            return GetBooleanRegisterValue(clientProxy, Resource.IncrementalUpdateRTSwitchValueName);
        }

        public void SetSessionIncrementalUpdate(IChangeReporterProviderClientProxy clientProxy, bool value)
        {
            SetBooleanRegisterValue(clientProxy, Resource.IncrementalUpdateRTSwitchValueName, value);
        }


        /// <summary>
        /// Values live under ProductCode\ManagedObjectName. A missing value or one that cannot be
        /// converted reads as false.
        /// </summary>
        private bool GetBooleanRegisterValue(IChangeReporterProviderClientProxy clientProxy, string valueName)
        {
            bool sessionImport = false;
            string subKey = Path.Combine(ProductCode, clientProxy.ManagedObjectName);
            object res = DB_Utils.GetRegistryDBSetting(Resource.ProductName, subKey, valueName);
            if (res != null)
            {
                try
                {
                    // A stored 0 reads as false and any other number as true, which matches the
                    // 0/1 written by SetBooleanRegisterValue.
                    sessionImport = Convert.ToBoolean(res);
                }
                catch
                {
                    sessionImport = false;
                }
            }
            return sessionImport;
        }

        /// <summary>
        /// Booleans are stored as 1 for true and 0 for false.
        /// </summary>
        private void SetBooleanRegisterValue(IChangeReporterProviderClientProxy clientProxy, string valueName, bool value)
        {
            SetIntRegisterValue(clientProxy, valueName, Convert.ToInt32(value));
        }

        private void SetIntRegisterValue(IChangeReporterProviderClientProxy clientProxy, string valueName, int value)
        {
            string subKey = Path.Combine(ProductCode, clientProxy.ManagedObjectName);
            DB_Utils.SetRegistryDBSetting(Resource.ProductName, subKey, valueName, Convert.ToInt32(value));
        }

        #endregion

        #region IImageProvider Members

        public Icon GetIcon(EllaVanLib.ImageTools.IconSize iconSize)
        {
            
            System.Drawing.Icon icon;
            // Sizes not listed fall back to the 16x16 icon.
            switch (iconSize)
            {
                case IconSize.Is16x16:
                    icon = EllaVan.ADChangeReporterProvider.Resource.ad_icon;
                    break;
                case IconSize.Is24x24:
                    icon = EllaVan.ADChangeReporterProvider.Resource.ad_icon24;
                    break;
                case IconSize.Is36x36:
                    icon = EllaVan.ADChangeReporterProvider.Resource.ad_icon36;
                    break;
                default:
                    icon = EllaVan.ADChangeReporterProvider.Resource.ad_icon;
                    break;
            }

            return icon;
        }

        #endregion

        #region IChangeReporterWebPresenter Members

        string IChangeReporterWebPresenter.WebCode
        {
            get {  
                return ResourceEx.Adcr; 
            }
        }

        #endregion

        #region IProductVersion Members

        public int MajorVersion
        {
            get { return this.version.MajorVersion; }
        }

        public int MinorVersion
        {
            get { return this.version.MinorVersion; }
        }

        public int EMCMajorVersion
        {
            get { return this.version.EMCMajorVersion; }
        }

        public int EMCMinorVersion
        {
            get { return this.version.EMCMinorVersion; }
        }

        #endregion
      
        #region IChangeReporterScheduleableProvider Members

        /// <summary>
        /// Explicit implementation that passes straight to the base controller's ScheduleTask.
        /// </summary>
        Task IChangeReporterProvider.ScheduleTask(IChangeReporterProviderClientProxy clientProxy)
        {
            return base.ScheduleTask(clientProxy);
        }

        #endregion
 
    }
}
