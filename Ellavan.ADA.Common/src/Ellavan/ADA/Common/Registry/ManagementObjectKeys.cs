using System;
using System.Collections.Generic;

namespace Ellavan.ADA.Common.Registry
{
	/// <summary>
	/// This class holds the registry keys of a monitored domain.
	/// </summary>
	public class ManagementObjectKeys
	{
		#region Fields

		/// <summary>
		/// The auto audit process root domain default value.
		/// </summary>
		public const int AutoAuditProcessRootDomainDefaultValue = 0;

		/// <summary>
		/// The auto audit supress adjustment warnings default value.
		/// </summary>
		public const int AutoAuditSupressAdjustmentWarningsDefaultValue = 0;

		/// <summary>
		/// The auto audit supress conflict warnings default value.
		/// </summary>
		public const int AutoAuditSupressConflictWarningsDefaultValue = 0;

		/// <summary>
		/// Auto-Audit thread time-out default value
		/// </summary>
		public const int AutoAuditThreadTimeoutDefaultValue = 60 * 60 * 1000; // 60 min

		/// <summary>
		/// The enable membership data collection default value.
		/// </summary>
		public static readonly int EnableMembershipDataCollectionDefaultValue;

		// name of the monitored domain
		private string m_domainName = string.Empty;

		// encoded name of the monitored domain
		private string m_encDomainName;

		// AutoAuditProcessRootDomain value
		private int m_autoAuditProcessRootDomain = -1;

		// AutoAuditSupressAdjustmentWarnings value
		private int m_autoAuditSupressAdjustmentWarnings = -1;

		// AutoAuditSupressConflictWarnings value
		private int m_autoAuditSupressConflictWarnings = -1;

		// AutoAuditThreadTimeout value
		private int m_autoAuditThreadTimeout = -1;

		// SaveChangesSupportOption value
		private int m_saveChangesSupportOption = -1;

		// IgnoreSchemaChanges value
		private int m_ignoreSchemaChanges = -1;

		// ErrorAlertingEnabled value
		private int m_errorAlertingEnabled = -1;

		// LogCollectorVersion value
		private int m_logCollectorVersion = -1;

		// CollectLogsCurrentDomain value
		private int m_collectLogsCurrentDomain = -1;

		// CollectLogsRootDomain value
		private int m_collectLogsRootDomain = -1;

		// CollectLogsAsynchronously value
		private int m_collectLogsAsynchronously = -1;

		// CollectLogsMaxThreads value
		private int m_collectLogsMaxThreads = -1;

		// TraceEvents value
		private int m_traceEvents = -1;

		// database settings object
		private DatabaseSettingsMO m_databaseOptions;

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of <see cref="ManagementObjectKeys"/> class.
		/// </summary>
		/// <param name="domainName">Name of the domain.</param>
		public ManagementObjectKeys(string domainName)
		{
			// The encoded domain name is not computed here. ProcessIntRegistryKey computes it
			// lazily on first use.
			m_domainName = domainName;
			// The database settings object is created eagerly and shares this instance's domain
			// name.
			DatabaseSettings = new DatabaseSettingsMO(domainName);
		}

		#endregion

		#region Public properties

		/// <summary>
		/// Gets the database settings.
		/// </summary>
		public DatabaseSettingsMO DatabaseSettings
		{
			get { return m_databaseOptions; }
			private set { m_databaseOptions = value; }
		}

		/// <summary>
		/// Gets the auto audit process root domain.
		/// </summary>
		public int AutoAuditProcessRootDomain
		{
			get
			{
				// This default must match the value that RegistryKeysCreator writes for missing
				// keys.
				ProcessIntRegistryKey(Keys.AutoAuditProcessRootDomain,
					AutoAuditProcessRootDomainDefaultValue,
					ref m_autoAuditProcessRootDomain);

				return m_autoAuditProcessRootDomain;
			}
		}

		/// <summary>
		/// Gets the auto audit supress ajustment warnings.
		/// </summary>
		public int AutoAuditSupressAdjustmentWarnings
		{
			get
			{
				ProcessIntRegistryKey(Keys.AutoAuditSupressAdjustmentWarnings,
					AutoAuditSupressAdjustmentWarningsDefaultValue,
					ref m_autoAuditSupressAdjustmentWarnings);

				return m_autoAuditSupressAdjustmentWarnings;
			}
		}

		/// <summary>
		/// Gets the auto audit supress conflict warnings.
		/// </summary>
		public int AutoAuditSupressConflictWarnings
		{
			get
			{
				ProcessIntRegistryKey(Keys.AutoAuditSupressConflictWarnings,
					AutoAuditSupressConflictWarningsDefaultValue,
					ref m_autoAuditSupressConflictWarnings);

				return m_autoAuditSupressConflictWarnings;
			}
		}

		/// <summary>
		/// Gets value of AutoAuditThreadTimeout registry key
		/// </summary>
		public int AutoAuditThreadTimeout
		{
			get
			{
				// The default is 3600000 (60 × 60 × 1000), which equals 60 minutes if the unit is
				// milliseconds.
				ProcessIntRegistryKey(Keys.AutoAuditThreadTimeout,
										AutoAuditThreadTimeoutDefaultValue,
										ref m_autoAuditThreadTimeout);

				return m_autoAuditThreadTimeout;
			}
		}

		public int SaveChangesSupportOption
		{
			get
			{
				ProcessIntRegistryKey(Keys.SaveChangesSupportOption,
					0,
					ref m_saveChangesSupportOption);

				return m_saveChangesSupportOption;
			}

		}

		/// <summary>
		/// Gets the value of IgnoreSchemaChanges registry key
		/// </summary>
		public int IgnoreSchemaChanges
		{
			get
			{
				ProcessIntRegistryKey(Keys.IgnoreSchemaChanges,
										0,
										ref m_ignoreSchemaChanges);

				return m_ignoreSchemaChanges;
			}
		}

		/// <summary>
		/// Gets the error alerting enabled.
		/// </summary>
		/// <value>The error alerting enabled.</value>
		public int ErrorAlertingEnabled
		{
			get
			{
				ProcessIntRegistryKey(Keys.ErrorAlertingEnabled,
					0,
					ref m_errorAlertingEnabled);

				return m_errorAlertingEnabled;
			}
		}

		/// <summary>
		/// Gets value of LogCollectorVersion registry key
		/// </summary>
		public int LogCollectorVersion
		{
			get
			{
				ProcessIntRegistryKey(Keys.LogCollectorVersion,
					1,
					ref m_logCollectorVersion);

				return m_logCollectorVersion;
			}
		}

		/// <summary>
		/// Gets the value of CollectLogsCurrentDomain registry key
		/// </summary>
		public int CollectLogsCurrentDomain
		{
			get
			{
				ProcessIntRegistryKey(Keys.CollectLogsCurrentDomain,
										1,
										ref m_collectLogsCurrentDomain);

				return m_collectLogsCurrentDomain;
			}
		}

		/// <summary>
		/// Gets the value of CollectLogsRootDomain registry key
		/// </summary>
		public int CollectLogsRootDomain
		{
			get
			{
				ProcessIntRegistryKey(Keys.CollectLogsRootDomain,
										1,
										ref m_collectLogsRootDomain);

				return m_collectLogsRootDomain;
			}
		}

		/// <summary>
		/// Gets the value of CollectLogsAsynchronously registry key
		/// </summary>
		public int CollectLogsAsynchronously
		{
			get
			{
				ProcessIntRegistryKey(Keys.CollectLogsAsynchronously,
										0,
										ref m_collectLogsAsynchronously);

				return m_collectLogsAsynchronously;
			}
		}

		/// <summary>
		/// Gets the value of CollectLogsMaxThreads registry key
		/// </summary>
		public int CollectLogsMaxThreads
		{
			get
			{
				// The default is 10 when the key is absent.
				ProcessIntRegistryKey(Keys.CollectLogsMaxThreads,
										10,
										ref m_collectLogsMaxThreads);

				return m_collectLogsMaxThreads;
			}
		}

		/// <summary>
		/// Gets the value of TraceEvents registry key
		/// </summary>
		public int TraceEvents
		{
			get
			{
				ProcessIntRegistryKey(Keys.TraceEvents,
					0,
					ref m_traceEvents);

				return m_traceEvents;
			}
		}

		#endregion

		#region Auxiliary methods

		private void ProcessIntRegistryKey(string keyName, int defaultValue, ref int currentValue)
		{
			// The encoded name is computed on first use. If encoding returns null or empty, the
			// encoding call is repeated on the next read.
			if (string.IsNullOrEmpty(m_encDomainName))
			{
				m_encDomainName = RegistryMethods.GetEncodedManagedObjectName(m_domainName);
			}

			// An empty subkey is used, unlike DatabaseSettingsMO, which adds a resource-string
			// subkey.
			RegistryMethods.ProcessIntRegistryKey(m_encDomainName, string.Empty, keyName, defaultValue, ref currentValue);
		}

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
			// The database options field is excluded from the trace output, so the nested object's
			// properties are not traced here.
			return Ellavan.ADA.Common.Tracing.ObjectTraceHelper.TraceProperties(this, new List<string>(){ "m_databaseOptions"});
		}
		#endregion

	}
}
