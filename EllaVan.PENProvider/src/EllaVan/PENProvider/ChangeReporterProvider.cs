/*
 * Plugs the PEN data provider into the ChangeReporter host, exposing its names, icons, forms,
 * wizard pages and licensing values, and managing its scheduled task and session objects. Display
 * values come from DialogResources and ResourceStrings, while registry locations, the engine file
 * name and the type GUID text come from StringDecoder. The scheduled task is named from the client
 * proxy's managed object name, and its enabled state follows the provider configuration loaded
 * through PENConfigurator. Session deletion relies on a session provider stored in a field, so one
 * of the two session initializers must run first.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using EllaVan.ChangeReporterConfigurator;
using EllaVan.PENProvider.Forms;
using EllaVan.ChangeReporterProviderInterfaces;
using EllaVan.PENProvider.PENConfiguration;
using EllaVanLib.TaskScheduler;
using Microsoft.Win32;
using WizardFramework = EllaVanLib.WizardFramework;

namespace EllaVan.PENProvider
{
	/// <summary>
	/// ChangeReporter PEN data provider class
	/// </summary>
	public class ChangeReporterProvider : ProviderScheduleTaskController<ScheduleTaskCommandLineCreator>,
	                                             IChangeReporterProvider, IChangeReporterProviderInterfaces, IChangeReporterProviderType, sessioninterfaces.IChangeReporterProviderLicInfo
	{
		#region Fields

		private readonly string m_ProviderName = DialogResources.GetDialogText11();
		private readonly string m_ProviderDisplayName = DialogResources.GetDialogText10();
		private readonly string m_ProviderDescription = DialogResources.GetDialogText09();
		private readonly Icon m_ProviderIcon = DialogResources.GetIcon03();
		/// <summary>
		/// Reading the static ManagedObjectTypeGUIDString here works because static fields are set
		/// before any instance field initializer runs.
		/// </summary>
		private readonly Guid m_ManagedObjectTypeGUID = new Guid(ManagedObjectTypeGUIDString);
		private readonly string m_ManagedObjectTypeName = DialogResources.GetDialogText03();
		private readonly Icon m_ManagedObjectTypeIcon = DialogResources.GetIcon01();
		private readonly string m_ManagedObjectTypeProviderDescription = DialogResources.GetDialogText04();
		private readonly int m_ManagedObjectTypeID = 10;

		/// <summary>
		/// Static, so every instance shares one list, and it is filled only by the first
		/// constructor call.
		/// </summary>
		private static readonly List<IManagedObjectTypeDescriptor> m_ManagedObjectTypeCollection =
              new List<IManagedObjectTypeDescriptor>();
		private static readonly string m_InstallPathRegistryKey = StringDecoder.DecodeString(-2137962168);
		private static readonly string m_InstallPathRegistryValue = StringDecoder.DecodeString(-2137962364);
		private static readonly string m_EngineExecutableName = StringDecoder.DecodeString(-2137962350);
		private static readonly string ManagedObjectTypeGUIDString = StringDecoder.DecodeString(-2137962268);
		/// <summary>
		/// Assigned by both InitializeSessionProvider and InitializeSessionReportRunner, and read
		/// by DeleteSession.
		/// </summary>
		private sessioninterfaces.IChangeReporterSessionProvider sessionProv;
		private sessioninterfaces.IChangeReporterSessionReportRunner sessionRunner;
		

		#endregion

		#region Constructor
		/// <summary>
		/// Building an instance also fills the shared descriptor list if it is still empty.
		/// </summary>
		public ChangeReporterProvider()
		{
			InitializeSupportedManagedObjectTypes();
		}
		#endregion

		#region Public properties

		/// <summary>
		/// Both properties return the same object, seen through a different interface.
		/// </summary>
		public IChangeReporterProvider Provider { get { return this; }}

		public IChangeReporterProviderType ProviderType { get { return this; }} 

		/// <summary>
		/// Needs sessionProv to be set by an earlier InitializeSessionProvider or
		/// InitializeSessionReportRunner call; the proxy's encoded object name is converted to its
		/// normal form before it is passed on.
		/// </summary>
		public void DeleteSession(IChangeReporterProviderClientProxy proxy, sessioninterfaces.IChangeReporterSession session)
		{
			string moname = sessioninterfaces.Shared_Methods.ConvertEncodedManObjNameToNormal(proxy.ManagedObjectName);
			sessionProv.DeleteSession(null, moname, session);
		}

		public string ProviderName {get { return m_ProviderName; }}

		public string ProviderDescription {get { return m_ProviderDescription; }}

		public string ProviderDisplayName {get { return m_ProviderDisplayName; }}

		public Icon ProviderIcon {get { return m_ProviderIcon; }}

        public string ProviderTaskPanelCaption { get { return DialogResources.GetDialogText15(); } }

        public Guid ManagedObjectTypeGUID { get { return m_ManagedObjectTypeGUID; } }

        public string ManagedObjectTypeName { get { return m_ManagedObjectTypeName; } }

        public Icon ManagedObjectTypeIcon { get { return m_ManagedObjectTypeIcon; } }

        public string ManagedObjectTypeProviderDescription { get { return m_ManagedObjectTypeProviderDescription; } }

        public Type FormType { get { return typeof(PENControl); } }

        public Type ViewType { get { return typeof(ProviderFormView); } }

		/// <summary>
		/// Each call builds a new one-page sequence holding a ProviderWizardPage tied to the given
		/// wizard and proxy.
		/// </summary>
		public List<WizardFramework.WizardPage> WizardPages(WizardFramework.WizardSheet wizard, IChangeReporterProviderClientProxy clientProxy)
		{
			List<WizardFramework.WizardPage> wizardPageSequence = new List<WizardFramework.WizardPage>();
			wizardPageSequence.Add(new Forms.ProviderWizardPage(wizard, clientProxy));
			return wizardPageSequence;
		}

		/// <summary>
		/// Loads the stored configuration and formats its text form into a dialog template, using
		/// an empty string when that text is null or empty.
		/// </summary>
		public string ProviderConfigStringRepresentation(IChangeReporterProviderClientProxy clientProxy)
		{
			PENConfigurator configurator = new PENConfigurator();
			configurator.Load(clientProxy.ProviderConfiguration);
			return String.Format(DialogResources.GetDialogText07(),
				String.IsNullOrEmpty(configurator.Configuration.ConfigStringRepresentation) ?
				"" : configurator.Configuration.ConfigStringRepresentation);
		}

        /// <summary>
        /// Each read of these three properties builds a new array or control rather than returning
        /// a cached one.
        /// </summary>
        public string[] ProviderTaskDescription { get { return new[] { DialogResources.GetDialogText13() }; } }

    	public UserControl SessionControl{ get { return new Forms.SessionUserControl(); } }

    	public UserControl QuickReportControl { get { return new Forms.QuickReportUserControl(); } }
		#endregion

		#region Overriden ProviderType methods
		/// <summary>
		/// The task name is a template with the managed object name inserted, so each managed
		/// object gets its own scheduled task.
		/// </summary>
		protected override string ProviderTaskName(IChangeReporterProviderClientProxy clientProxy)
		{
			string taskName = String.Format(DialogResources.GetDialogText14(),
			                                clientProxy.ManagedObjectName);
			return taskName;
		}

		/// <summary>
		/// Plain concatenation, so the registry value must end with a path separator for the file
		/// name to join correctly.
		/// </summary>
		protected override string GetProviderEngineModulePath()
		{
			return GetProviderInstallPath() + m_EngineExecutableName;
		}

		/// <summary>
		/// Reads the install directory from a value under HKEY_LOCAL_MACHINE.
		/// </summary>
		protected override string GetProviderInstallPath()
		{
            RegistryKey regKey = Registry.LocalMachine.OpenSubKey(m_InstallPathRegistryKey);
			string binariesPath = (string)regKey.GetValue(m_InstallPathRegistryValue);
			return binariesPath;		    
		}

		/// <summary>
		/// Sets the task's enabled state from the configuration, saves it, then lets the base class
		/// do its own update.
		/// </summary>
		public override void UpdateScheduleTask(IChangeReporterProviderClientProxy clientProxy)
		{

			PENConfigurator  configurator = new PENConfigurator();
			configurator.Load(clientProxy.ProviderConfiguration);

			Task task = ProviderTask(ProviderTaskName(clientProxy));

			bool taskStatus = configurator.Configuration.EnableProvider;

		    // Only the Disabled bit is touched: when EnableProvider is true it is cleared with &
		    // ~Disabled, otherwise it is set with |, so every other flag stays as it was.
		    task.Flags = taskStatus ? task.Flags & ~TaskFlags.Disabled : task.Flags | TaskFlags.Disabled;

			SaveTask(task);
			base.UpdateScheduleTask(clientProxy);
		}

		/// <summary>
		/// The event args must be UpdateEventArgs, or the cast throws InvalidCastException; action
		/// names other than the two below are ignored.
		/// </summary>
		public void Update(IChangeReporterProviderClientProxy clientProxy, EventArgs e)
		{
			UpdateEventArgs eventArgs = (UpdateEventArgs)e;
			if (eventArgs.UpdateActionReference.ToString().Equals("SuspendProvider"))
			{
				ChangeScheduleTaskState(clientProxy, false);
			}

			if (eventArgs.UpdateActionReference.ToString().Equals("ResumeProvider"))
			{
				ChangeScheduleTaskState(clientProxy, true);
			}
		}

		public void Release(IChangeReporterProviderClientProxy clientProxy)
		{
		}

		/// <summary>
		/// Opens the PEN inventory session store at the data path from the repository settings of
		/// the proxy's configurator, and keeps it in sessionProv for later deletes.
		/// </summary>
		public sessioninterfaces.IChangeReporterSessionProvider
			InitializeSessionProvider(IChangeReporterProviderClientProxy clientProxy)
		{
			sessioninterfaces.eSessionProvider _prov =
				sessioninterfaces.eSessionProvider.PENInventoryDB;
			sessionProv = new PENLib.SessionsNMC();			
			// The configurator is cast to the concrete ChangeReporterConfigurator class to reach
			// its repository settings.
			string moname = ((ChangeReporterConfigurator.ChangeReporterConfigurator)
				clientProxy.ChangeReporterConfigurator).Configuration.Settings.RepositorySettings.StoreDataPath;
			sessionProv.Initialize(moname, sessioninterfaces.Shared_Methods.ConvertEncodedManObjNameToNormal(clientProxy.ManagedObjectName), _prov);
			return sessionProv;
		}

		/// <summary>
		/// Also replaces sessionProv, here opened at the repository path from
		/// ConfigurationSettings, and returns a new ReportCreator that is stored in sessionRunner.
		/// </summary>
		public sessioninterfaces.IChangeReporterSessionReportRunner
			InitializeSessionReportRunner(IChangeReporterProviderClientProxy clientProxy)
		{
			sessioninterfaces.eSessionProvider _prov =
				sessioninterfaces.eSessionProvider.PENInventoryDB;
			sessionProv = new PENLib.SessionsNMC();
			sessionProv.Initialize(sessioninterfaces.ConfigurationSettings.
				GetChangeReporterRepositoryPath(),
				sessioninterfaces.Shared_Methods.ConvertEncodedManObjNameToNormal(clientProxy.ManagedObjectName),
				_prov);
			sessionRunner = new PENLib.ReportCreator();
			return sessionRunner;
		}

		public List<IManagedObjectTypeDescriptor> ManagedObjectTypeDescriptors { get { return m_ManagedObjectTypeCollection; } }

		/// <summary>
		/// Adds the PEN descriptor with type ID 10, plus an organizational unit descriptor when the
		/// product check reports a full version; a non-empty list makes later calls return at once.
		/// </summary>
		private void InitializeSupportedManagedObjectTypes()
		{
			if (m_ManagedObjectTypeCollection.Count > 0)
				return;
			m_ManagedObjectTypeCollection.Add(
				new IManagedObjectTypeDescriptor(
					m_ManagedObjectTypeGUID, m_ManagedObjectTypeName, m_ManagedObjectTypeIcon, m_ManagedObjectTypeProviderDescription,
					m_ManagedObjectTypeID
				)
			);
			if(EllaVanLib.AD_Utils.IsFullVersion(ResourceStrings.GetProductName()))
			{
				m_ManagedObjectTypeCollection.Add(new OrgUnitCRProviderType.OrgUnitManagedObjectTypeDescriptor());
			}
		}

		#endregion

		#region Licensing

		/// <summary>
		/// Splits a comma-separated resource string, then trims and upper-cases each part; for
		/// example " ab, Cd" yields "AB" and "CD".
		/// </summary>
		public string[] ProductCodes
		{
			get
			{
				string[] vals = ResourceStrings.GetLocalizedText11().Split(',');
				for(int i=0;i<vals.Length;i++)
				{
					vals[i] = vals[i].Trim().ToUpper();
				}
				return vals;
			}
		}
		public string ProductName
		{
			get
			{
				return ResourceStrings.GetLocalizedText07();
			}
		}
		public string ProductCode
		{
			get
			{
				return ResourceStrings.GetProductName();
			}
		}		
		/// <summary>
		/// Int32.Parse throws FormatException if the resource text is not a whole number, and
		/// DB_productCode parses its resource the same way.
		/// </summary>
		public int DBversion
		{
			get
			{
				return Int32.Parse(ResourceStrings.GetLocalizedText03());
			}
		}
		public object ExternalValue
		{
			get
			{
				throw new Exception("Not supported");
			}
		}
		public int DB_productCode
		{
			get
			{
				return Int32.Parse(ResourceStrings.GetLocalizedText02());
			}
		}
		public string DBScriptName
		{
			get
			{
				throw new Exception("Not supported");
			}
		}
		/// <summary>
		/// Explicit interface member that forwards the call to the base controller's ScheduleTask.
		/// </summary>
		EllaVanLib.TaskScheduler.Task IChangeReporterProvider.ScheduleTask(IChangeReporterProviderClientProxy clientProxy)
		{
			return base.ScheduleTask(clientProxy);
		}
		#endregion
	}
}
