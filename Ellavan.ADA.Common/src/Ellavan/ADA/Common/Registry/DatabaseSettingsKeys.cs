namespace Ellavan.ADA.Common.Registry
{
	/// <summary>
	/// This class holds the database settings keys.
	/// </summary>
	public class DatabaseSettingsKeys
	{
		#region Fields

		// indicates Active Roles Server enabled
		protected int ar_enabled = -1;

		// SQL integrated authentication flag
		protected int integrated = -1;

		// Configure Database Wizard should be shown instead of Database Settings page
		protected int showConfigureDBWizard = -1;

		// flag indicating where Wizard should use defaults to configure DB
		protected int use_defaults = -1;

		// SRS integrated authentication flag
		protected int srsintegrated = -1;

		// database name
		protected string database = string.Empty;

		// username
		protected string username = string.Empty;

		// user password
		protected string password = string.Empty;

		// Report Manager URL
		protected string report_manager = string.Empty;

		// Report Server URL
		protected string report_server = string.Empty;

		// SQL Server Instance Name
		protected string server = string.Empty;
		/// <summary>
		/// Like the other string fields, these start empty. Their getters retry the registry lookup
		/// until a non-empty value is returned.
		/// </summary>
		protected string srspassword = string.Empty;
		protected string srsusername = string.Empty;

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="DatabaseSettingsKeys"/> class.
		/// </summary>
		public DatabaseSettingsKeys()
		{
		}

		#endregion

		#region Public properties

		/// <summary>
		/// Indicates whether Active Roles Server enabled.
		/// </summary>
		public bool Ar_enabled
		{
			// There is no -1 guard, so the helper is consulted on every read. Only a value above 0
			// counts as enabled.
			get { ProcessIntRegistryKey("ar_enabled", 0, ref ar_enabled);
				if (ar_enabled > 0)
				{
					return true;
				}
				else
				{
					return false;
				}
			}
		}

		/// <summary>
		/// SQL integrated authentication flag.
		/// </summary>
		public bool Integrated
		{
			get
			{
				// Only a value above 0 counts as true. Zero and negative values mean not
				// integrated.
				ProcessIntRegistryKey("integrated", 0, ref integrated);
				if (integrated > 0)
				{
					return true;
				}
				else
				{
					return false;
				}
			}
		}

		/// <summary>
		/// Configure Database Wizard should be shown instead of Database Settings page.
		/// </summary>
		public int ShowConfigureDBWizard
		{
			get { ProcessIntRegistryKey("showConfigureDBWizard", 0, ref showConfigureDBWizard); return showConfigureDBWizard; }
		}

		/// <summary>
		/// SRS integrated authentication flag.
		/// </summary>
		public int Srsintegrated
		{
			get { ProcessIntRegistryKey("srsintegrated", 0, ref srsintegrated); return srsintegrated; }
		}

		/// <summary>
		/// flag indicating where Wizard should use defaults to configure DB.
		/// </summary>
		public bool Use_defaults
		{
			// The default is 1, so when the key is absent the wizard uses defaults.
			get { ProcessIntRegistryKey("use_defaults", 1, ref use_defaults);
				if (use_defaults > 0) { return true; } else { return false; } 
			}
		}



		/// <summary>
		/// database name.
		/// </summary>
		public string Database
		{
			get
			{
				if (string.IsNullOrEmpty(database))
				{
					database = GetRegistryKey("database");
				}
				return database;
			}
		}

		/// <summary>
		/// username.
		/// </summary>
		public string Username
		{
			get
			{
				if (string.IsNullOrEmpty(username))
				{
					username = GetRegistryKey("username");
				}
				return username;
			}
		}

		/// <summary>
		/// user password.
		/// </summary>
		public string Password
		{
			get
			{
				// The password is cached once it is non-empty. An empty registry value is looked
				// up again on each read.
				if (string.IsNullOrEmpty(password))
				{
					password = GetRegistryKey("password");
					if (string.IsNullOrEmpty(password))
					{
						password = AD_Utils.DecodeString(password);
					}
				}
				return password;
			}
		}

		/// <summary>
		/// Report Manager URL.
		/// </summary>
		public string Report_manager
		{
			get
			{
				if (string.IsNullOrEmpty(report_manager))
				{
					report_manager = GetRegistryKey("report_manager");
				}
				return report_manager;
			}
		}

		/// <summary>
		/// Report Server URL.
		/// </summary>
		public string Report_server
		{
			get
			{
				if (string.IsNullOrEmpty(report_server))
				{
					report_server = GetRegistryKey("report_server");
				}
				return report_server;
			}
		}

		/// <summary>
		/// SQL Server Instance Name.
		/// </summary>
		public string Server
		{
			get
			{
				if (string.IsNullOrEmpty(server))
				{
					server = GetRegistryKey("server");
				}
				return server;
			}
		}

		public string Srspassword
		{
			get
			{
				if (string.IsNullOrEmpty(srspassword))
				{
					srspassword = GetRegistryKey("srspassword");
				}
				return srspassword;
			}
		}

		public string Srsusername
		{
			get
			{
				if (string.IsNullOrEmpty(srsusername))
				{
					srsusername = GetRegistryKey("srsusername");
				}
				return srsusername;
			}
		}

		#endregion

		#region Auxiliary methods

		/// <summary>
		/// Retrieves appropriate key value from registry.
		/// </summary>
		/// <param name="keyName">Name the of key which value should be retrieved.</param>
		/// <returns>Value of the key in registry.</returns>
		protected virtual string GetRegistryKey(string keyName)
		{
			// The location comes from two resource strings. DatabaseSettingsMO overrides this
			// method to read from a per-domain location instead.
			return RegistryMethods.GetRegistryKey(string.Empty, ResourceStrings.GetString(-1403094914), ResourceStrings.GetString(-1403095034), keyName);
		}

		/// <summary>
		/// Configures the integer key's value according to the current Windows Registry setting.
		/// </summary>
		/// <param name="keyName">Name of the Windows Registry key.</param>
		/// <param name="defaultValue">The default value.</param>
		/// <param name="currentValue">The current value which is updated.</param>
		protected virtual void ProcessIntRegistryKey(string keyName, int defaultValue, ref int currentValue)
		{
			// This must use the same location as GetRegistryKey so that string and integer
			// settings come from one key.
			RegistryMethods.ProcessIntRegistryKey(string.Empty, ResourceStrings.GetString(-1403094914), ResourceStrings.GetString(-1403095034), keyName, defaultValue, ref currentValue);
		}

		#endregion
	}
}
