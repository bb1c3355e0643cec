// using ReflectionLogger; (the reflection logger and its MaskValue attribute stand in 055, see GlobalUsings.cs)

namespace Ellavan.Spa.Common.Sit.Config
{
	/// <summary>
	/// Unlike the neighbouring settings classes, every property here has a public setter. The
	/// constructor assigns through those setters rather than to the fields, so any code added to a
	/// setter also runs during construction.
	/// </summary>
	internal class ReportingSettings
	{
		private bool enabled;

		private bool windowsAuthentication;

		private string userName;

		private string database;

		private string sqlServerInstance;

		private string password;

		private int databaseVersion;

		public bool Enabled
		{
			get
			{
				return enabled;
			}
			set
			{
				enabled = value;
			}
		}

		public bool WindowsAuthentication
		{
			get
			{
				return windowsAuthentication;
			}
			set
			{
				windowsAuthentication = value;
			}
		}

		public string UserName
		{
			get
			{
				return userName;
			}
			set
			{
				userName = value;
			}
		}

		public string Database
		{
			get
			{
				return database;
			}
			set
			{
				database = value;
			}
		}

		public string SqlServerInstance
		{
			get
			{
				return sqlServerInstance;
			}
			set
			{
				sqlServerInstance = value;
			}
		}

		/// <summary>
		/// Password is the only member marked with MaskValue. A newly added secret property does
		/// not share that marking unless the attribute is put on it too.
		/// </summary>
		[MaskValue]
		public string Password
		{
			get
			{
				return password;
			}
			set
			{
				password = value;
			}
		}

		public int DatabaseVersion
		{
			get
			{
				return databaseVersion;
			}
			set
			{
				databaseVersion = value;
			}
		}

		/// <summary>
		/// No value is checked against another: userName and password are stored even when
		/// windowsAuthentication is true, and a false enabled does not clear the connection fields.
		/// </summary>
		public ReportingSettings(bool enabled, bool windowsAuthentication, string userName, string database, string sqlServerInstance, string password, int databaseVersion)
		{
			Enabled = enabled;
			WindowsAuthentication = windowsAuthentication;
			UserName = userName;
			Database = database;
			SqlServerInstance = sqlServerInstance;
			Password = password;
			DatabaseVersion = databaseVersion;
		}
	}
}
