using System;
using System.Text;
using Ellavan.ADA.Common.Tracing;

namespace Ellavan.ADA.Common.Registry
{
	/// <summary>
	/// This class holds the database settings keys of a monitored domain.
	/// </summary>
	public class DatabaseSettingsMO : DatabaseSettingsKeys
	{		
		#region Constructors

		/// <summary>
		/// Initializes a new instance of <see cref="DatabaseSettingsMO"/>.
		/// </summary>
		/// <param name="domainName">Name of the domain.</param>
		public DatabaseSettingsMO(string domainName)
		{
			// The encoded name is computed once, in the constructor. Every per-domain read and
			// write below depends on it.
			m_domainName = domainName;
			m_encDomainName = RegistryMethods.GetEncodedManagedObjectName(domainName);
		}

		#endregion

		#region Auxiliary methods

		/// <summary>
		/// Retrieves appropriate key value from the domain registry.
		/// </summary>
		/// <param name="keyName">Name the of key which value should be retrieved.</param>
		/// <returns>Value of the key in the domain registry.</returns>
		protected override string GetRegistryKey(string keyName)
		{
			// Reads under the encoded domain name, with one resource-string subkey instead of the
			// two used by the base class.
			return RegistryMethods.GetRegistryKey(m_encDomainName, ResourceStrings.GetString(-1403094914), keyName);
		}

		/// <summary>
		/// Configures the integer key's value according to the current Windows Registry setting.
		/// </summary>
		/// <param name="keyName">Name of the registry key.</param>
		/// <param name="defaultValue">The default value.</param>
		/// <param name="currentValue">The current value which is updated.</param>
		protected override void ProcessIntRegistryKey(string keyName, int defaultValue, ref int currentValue)
		{
			// This must use the same location as GetRegistryKey and SetIntRegistryKey so that
			// reads see what was written.
			RegistryMethods.ProcessIntRegistryKey(m_encDomainName, ResourceStrings.GetString(-1403094914), keyName, defaultValue, ref currentValue);
		}

		#region Update methods

		/// <summary>
		/// Sets int key value.
		/// </summary>
		/// <param name="keyName">Name of the key.</param>
		/// <param name="value">The value to set.</param>
		protected virtual void SetIntRegistryKey(string keyName, int value)
		{
			// Integers are written as their decimal string form.
			RegistryMethods.SetRegistryKey(m_encDomainName, ResourceStrings.GetString(-1403094914), keyName, value.ToString());
		}

		#endregion

		#endregion

		#region Overrided methods

		/// <summary>
		/// Returns a <see cref="T:System.String"/> that represents the current <see cref="T:System.Object"/>.
		/// </summary>
		/// <returns>
		/// A <see cref="T:System.String"/> that represents the current <see cref="T:System.Object"/>.
		/// </returns>
		public override string ToString()
		{
			return ObjectTraceHelper.TraceProperties(this);
		}

		#endregion

		#region Fields

		// name of the monitored domain
		private string m_domainName = string.Empty;

		// encoded name of the monitored domain
		private string m_encDomainName = string.Empty;

		// store_enabled value
		private int m_store_enabled = -1;

		// store_info value
		private int m_store_info = -1;

		// SessionImport value
		private int m_sessionImport = -1;

		// incremental update value
		private int m_sessionIncrementalUpdate = -1;

		// number of days in the past for retrieving events
		private int m_sessionImportDays = -1;

		// "was always switched on" value
		private int m_sessionImportGP = -1;

		// "always on" value
		private int m_sessionImportGPAlwaysSwitchedOn = -1;

		#endregion

		/// <summary>
		/// Property for (session import - always on)
		/// </summary>
		public int SessionImportGP
		{
			// SessionImportGP reads "gpo.iniScript" into the field named
			// m_sessionImportGPAlwaysSwitchedOn. The field names do not match the property names.
			get { ProcessIntRegistryKey("gpo.iniScript", 0, ref m_sessionImportGPAlwaysSwitchedOn); return m_sessionImportGPAlwaysSwitchedOn; }
		}

		/// <summary>
		/// Gets or sets the session import GP was always switched on.
		/// </summary>
		public int SessionImportGPWasAlwaysSwitchedOn
		{
			// The setter writes to the registry but does not update m_sessionImportGP. The getter
			// has no -1 guard, so the helper is consulted again on the next read.
			get { ProcessIntRegistryKey("gpo.restored", 1, ref m_sessionImportGP); return m_sessionImportGP; }
			set { SetIntRegistryKey("gpo.restored", value); }
		}

		/// <summary>
		/// Indicates whether automatic session snapshort import is enabled.
		/// </summary>
		public int SessionImport
		{
			get	{ ProcessIntRegistryKey("SessionImport", 0, ref m_sessionImport); return m_sessionImport; }
		}

		/// <summary>
		/// Indicates whether incremental import of session events is enabled.
		/// </summary>
		public int SessionIncrementalUpdate
		{
			// The key name "dumper.fileType" differs from the property name, so keep this key name
			// as it stands.
			get	{ ProcessIntRegistryKey("dumper.fileType", 0, ref m_sessionIncrementalUpdate);	return m_sessionIncrementalUpdate; }
		}

		/// <summary>
		/// Specifies a number of days that represents interval in the past for retrieving events.
		/// </summary>
		public int SessionImportDays
		{
			// The default is 0 days when the key is absent.
			get	{ ProcessIntRegistryKey("dumper.logofprevdays", 0, ref m_sessionImportDays); return m_sessionImportDays; }
		}

		/// <summary>
		/// Indicates whether logon session data collection is enabled.
		/// </summary>
		public int Store_enabled
		{
			get	{ ProcessIntRegistryKey("store_enabled", 0,	ref m_store_enabled); return m_store_enabled; }
		}

		/// <summary>
		/// Indicates whether logon session data storage purging is enabled.
		/// </summary>
		public int Store_info
		{
			get	{ ProcessIntRegistryKey("store_info", 0, ref m_store_info);	return m_store_info; }
		}
	}
}
