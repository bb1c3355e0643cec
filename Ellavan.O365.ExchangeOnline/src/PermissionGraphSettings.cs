using System;
using System.IO;
using System.Xml.Serialization;
using Ellavan.Auditing;
using Ellavan.Auditing.Services;

namespace Ellavan.O365.ExchangeOnline
{
	#region class PermissionGraphSettings

	/// <summary>
	/// This class allows setting up parameters related to request timeouts, retries, etc.
	/// </summary>
	public class PermissionGraphSettings
	{
		#region Fields

		/// <summary>
		/// Each default is public so callers can compare against it. The field initializers below
		/// use the defaults, so a property missing from XML keeps them.
		/// </summary>
		public const int DefaultTimeoutMin = 30;
		private int timeoutMin = DefaultTimeoutMin; // timeout for a request.

        public const int DefaultRetryTimeoutSec = 10;
		private int retryTimeoutSec = DefaultRetryTimeoutSec; // time between request retries.

        public const int DefaultRetryCount = 3;
		private int retryCount = DefaultRetryCount; // retry count of making a request to Graph API.

        public const bool DefaultRecreateRequestOnRetry = true;
		private bool recreateRequestOnRetry = DefaultRecreateRequestOnRetry; // recreate request object on retry.

        public const bool DefaultRequestKeepAlive = true;
		private bool requestKeepAlive = DefaultRequestKeepAlive; // keep alive flag used in HttpWebRequest instance.

		#endregion

		#region Constructors

		/// <summary>
		/// This constructor is mandatory for XML serializer.
		/// </summary>
		public PermissionGraphSettings()
		{
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets and sets timeout for a request.
		/// </summary>
		public int TimeoutMin
		{
			get => timeoutMin;
			set => timeoutMin = value;
		}

		/// <summary>
		/// Excluded from XML because it is derived from TimeoutMin. For example, 30 gives 00:30:00.
		/// </summary>
		[XmlIgnore]
		public TimeSpan Timeout => new TimeSpan(0, 0, TimeoutMin, 0);

        /// <summary>
        /// Gets and sets time between request retries.
        /// </summary>
        public int RetryTimeoutSec
        {
			get => retryTimeoutSec;
			set => retryTimeoutSec = value;
		}

        /// <summary>
        /// Derived from RetryTimeoutSec and not serialized. For example, 10 gives 00:00:10.
        /// </summary>
        [XmlIgnore]
		public TimeSpan RetryTimeout => new TimeSpan(0, 0, 0, RetryTimeoutSec);

		/// <summary>
		/// Gets and sets retry count of making a request to Graph API.
		/// </summary>
		public int RetryCount
		{
			get => retryCount;
			set => retryCount = value;
		}

        /// <summary>
        /// Gets and sets recreate request object on retry flag.
        /// </summary>
        public bool RecreateRequestOnRetry
        {
			get => recreateRequestOnRetry;
			set => recreateRequestOnRetry = value;
		}

        /// <summary>
        /// Gets and sets keep alive flag used in HttpWebRequest instance.
        /// </summary>
        public bool RequestKeepAlive
        {
			get => requestKeepAlive;
			set => requestKeepAlive = value;
		}

		#endregion

		#region Methods

		public override string ToString()
		{
		    return $"TimeoutMin = {TimeoutMin} " +
		           $"Timeout = {Timeout} " +
                   $"RetryTimeoutSec = {RetryTimeoutSec} " +
                   $"RetryTimeout = {RetryTimeout} " +
		           $"RetryCount = {RetryCount} " +
		           $"RecreateRequestOnRetry = {RecreateRequestOnRetry} " +
		           $"RequestKeepAlive = {RequestKeepAlive}";
		}
		#endregion
	}

	#endregion

	#region class PermissionGraphSettingsManager

	/// <summary>
	/// This class works with settings' file.
	/// </summary>
	public class PermissionGraphSettingsManager
	{
		/// <summary>
		/// Loads the settings from file.
		/// </summary>
		/// <param name="shortTermArchivePath">The archive path where to find settings file.</param>
		/// <returns>Returns PermissionGraphSettings reference.</returns>
		public static PermissionGraphSettings GetSettings(string shortTermArchivePath)
		{
			// The settings file sits under the permissions path derived from the archive path, not
			// directly in the archive folder.
			var pathManager = new RepositoryExchOnlinePathManager( shortTermArchivePath );
			string settingsPath = Path.Combine(pathManager.GetPermissionsPath(), @"PermissionGraphSettings.xml");

			// The storage is wrapped in a synchronized storage named after this manager, so
			// concurrent loads of the same file are serialized.
			ISettingsStorage<PermissionGraphSettings> storage =
				new SynchronizedSettingsFileStorage<PermissionGraphSettings>(new SettingsFileStorage<PermissionGraphSettings>(), nameof(PermissionGraphSettingsManager));

			if (storage.TryLoad(settingsPath, out var settings))
			{
				System.Diagnostics.Trace.TraceInformation("PermissionGraphSettings loaded.");
				return settings;
			}
			else
			{
				// Unlike PermissionCollectionSettingsManager, this path does not write defaults to
				// disk. The file stays absent and defaults are rebuilt on each call.
				var defaultSettings = new PermissionGraphSettings();
				System.Diagnostics.Trace.TraceInformation("PermissionGraphSettings are not defined using default settings: {0}", defaultSettings.ToString());
				return defaultSettings;
			}
		    
		}

        /// <summary>
        /// Saves settings into the file.
        /// </summary>
        /// <param name="shortTermArchivePath">The archive path where to find settings file.</param>
        /// <param name="settings">The existing settings.</param>
		public static void SaveSettings(string shortTermArchivePath, PermissionGraphSettings settings)
		{
			var pathManager = new RepositoryExchOnlinePathManager( shortTermArchivePath );
			string settingsPath = Path.Combine(pathManager.GetPermissionsPath(), @"PermissionGraphSettings.xml");

			// Saving goes straight to SettingsFileStorage without the synchronized wrapper that
			// GetSettings uses.
			var defaultStorage = new SettingsFileStorage<PermissionGraphSettings>();
			defaultStorage.Save(settingsPath, settings);
		}
	}

	#endregion
}
