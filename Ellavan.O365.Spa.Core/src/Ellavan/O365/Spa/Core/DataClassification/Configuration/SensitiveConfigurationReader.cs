/*
 * Builds the data classification settings object for the collector from two configuration trees
 * and logs the result. GetDataClassificationConfiguration first creates receiver, REST API,
 * classifier and health log settings that start from their defaults. It then hands them to the
 * private Read helpers, which overwrite only what the nodes supply. The classifier part is read
 * from both the DDC node and the collector's DataClassificationConfiguration child; the other
 * three come from that child alone. Every integer attribute that maps to a time span goes through
 * ToTimeSpan or ToMinutesTimeSpan, so a negative value keeps the preset default.
 */
using System;
using System.Linq;
using Common.Logging;
using Ellavan.AuditCore;
using Ellavan.Common.DcLib;
using Ellavan.Common.DcLib.Ixdevo;
using static Ellavan.O365.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems;
using Ellavan.O365.Spa.DcLib.Core;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;

namespace Ellavan.O365.Spa.Core.DataClassification.Configuration
{
	/// <summary>
	/// SensitiveData configuration reader
	/// </summary>
	public class SensitiveConfigurationReader
	{
		/// <summary>
		/// Reads the data classification configuration
		/// </summary>
		/// <param name="ddcNode">Node containing definition of Data discovery and classification engine server endpoint.</param>
		/// <param name="collectorsNode">Node containing definition of collector configuration.</param>
		/// <param name="sourceSelector">Source Selector, used to check if specified source item is selected for inventory</param>
		/// <param name="documentOmit">Implementation is used to check if the specified SpDocumentInventoryItem instance can be omitted without indexing</param>
		/// <param name="ixdevoVersionValidator"><see cref="IIxdevoVersionValidator"/> implementation should check if ixdevo version supports requests from sensitive</param>
		public static IDataClassificationConfiguration GetDataClassificationConfiguration(IACNode ddcNode,
			IACNode collectorsNode, ISpSourceSelector sourceSelector, ISpDocumentOmit documentOmit,
			IIxdevoVersionValidator ixdevoVersionValidator, ILog logger)
		{
			// SetDefault must run before any reading, because each Read helper passes the existing
			// value as the fallback argument; without it the fallbacks would be whatever a freshly
			// constructed settings object holds.
			var receiverSettings = new SpDcReceiverSettings();
			SpDcReceiverSettings.SetDefault(receiverSettings);
			// The selector, omit check and version validator are attached here unchanged; the file
			// only reads the Settings part of the receiver configuration from nodes.
			var receiverConfiguration = new DcReceiverConfiguration()
			{
				Settings = receiverSettings,
				SourceSelector = sourceSelector,
				DocumentOmit = documentOmit,
				IxdevoVersionValidator = ixdevoVersionValidator
			};

			var restApiConfiguration = new RestApiDcReceiverConfiguration();

			var classifierConfiguration = new ClassifierConfiguration();

			var logConfiguration = new HealthLogConfiguration();

			// When collectorsNode is null the whole ?. chain yields null, and a using block over a
			// null reference is legal in C#, so disposal is simply skipped and the REST API, log
			// and receiver settings keep their defaults.
			using (var dataClassificationConfigurationNode = collectorsNode?.CheckChildByName(SpaOnlineCollectorNode.DataClassificationConfiguration.Name))
			{
				// Called even when the child node is null, because the classifier settings also
				// draw on ddcNode; the method copes with either node being null through its own
				// null checks.
				ReadClassifierConfiguration(ddcNode, dataClassificationConfigurationNode, classifierConfiguration);
				if (dataClassificationConfigurationNode != null)
				{
					ReadRestApiConfiguration(dataClassificationConfigurationNode, restApiConfiguration);
					ReadLogConfiguration(dataClassificationConfigurationNode, logConfiguration);
					ReadReceiverConfiguration(dataClassificationConfigurationNode, receiverConfiguration, logger);
				}
			}

			// Set after all reading, so this flag is true in every returned configuration whatever
			// the nodes contain.
			receiverConfiguration.Settings.ThrowBusyException = true;
			return new DataClassificationConfiguration()
			{
				ClassifierConfiguration = classifierConfiguration,
				RestApiConfiguration = restApiConfiguration,
				DcReceiverConfiguration = receiverConfiguration,
				HealthLogConfiguration = logConfiguration
			};
		}

		/// <summary>
		/// Logs webservice and receiver settings
		/// </summary>
		public static void LogConfiguration(IDataClassificationConfiguration config, ILog logger)
		{
			// Each of the four parts, and the receiver's Settings, is dereferenced with GetType,
			// so a null part throws NullReferenceException here. For the receiver only Settings is
			// described, not the selector, omit check or validator objects.
			var sourceConfig = ReflectionLogger.GetObjectPublicPropertiesDescription(config.ClassifierConfiguration, config.ClassifierConfiguration.GetType());
			var webServiceConfig = ReflectionLogger.GetObjectPublicPropertiesDescription(config.RestApiConfiguration, config.RestApiConfiguration.GetType());
			var receiverConfig = ReflectionLogger.GetObjectPublicPropertiesDescription(config.DcReceiverConfiguration.Settings, config.DcReceiverConfiguration.Settings.GetType());
			var logConfig = ReflectionLogger.GetObjectPublicPropertiesDescription(config.HealthLogConfiguration, config.HealthLogConfiguration.GetType());

			LogPropertiesDescription(sourceConfig, "DDC SOURCE configuration properties:", logger);
			LogPropertiesDescription(webServiceConfig, "DDC SERVER configuration properties:", logger);
			LogPropertiesDescription(receiverConfig, "DDC CONNECTION and STORAGE configuration properties:", logger);
			LogPropertiesDescription(logConfig, "DDC LISTENER configuration properties:", logger);
		}

		/// <summary>
		/// Writes one Info entry per section: the header alone when the description is null or
		/// empty, otherwise the header and the description on a new line.
		/// </summary>
		private static void LogPropertiesDescription(string propertiesDescription, string messageHeader, ILog logger)
		{
			// InvariantCulture keeps the formatting of the message independent of the machine's
			// locale.
			logger.InfoFormat(System.Globalization.CultureInfo.InvariantCulture,
				"{0}{1}",
				messageHeader,
				string.IsNullOrEmpty(propertiesDescription) ? "" : Environment.NewLine + propertiesDescription);
		}

		/// <summary>
		/// The second parameter receives the collector's DataClassificationConfiguration node, not
		/// the collectors node itself; either node may be null, and each part is read only when its
		/// own child exists.
		/// </summary>
		private static void ReadClassifierConfiguration(IACNode ddcNode, IACNode collectorsNode, ClassifierConfiguration classifierConfiguration)
		{
			Throw.IfNullElseReturn(classifierConfiguration,"classifierConfiguration");

			using (var ddcSettingsNode = ddcNode?.CheckChildByName(Configurations.Interfaces.Nodes.DdcNode.DdcSettingsNode.Name))
			{
				// With a missing settings node the ?. yields null and ?? keeps the current
				// EnabledForSearch, so an absent node never changes it.
				classifierConfiguration.EnabledForSearch = ddcSettingsNode?.GetAttributeBool(Configurations.Interfaces.Nodes.DdcNode.DdcSettingsNode.EnabledForSearch, false, 
					classifierConfiguration.EnabledForSearch) ?? classifierConfiguration.EnabledForSearch;
			}

			// UserName and Host are only touched when the endpoint node exists; otherwise their
			// defaults remain.
			using (var endpointSettingsNode = ddcNode?.CheckChildByName(Configurations.Interfaces.Nodes.DdcNode.EndpointSettingsNode.Name))
			{
				if (endpointSettingsNode != null)
				{
					classifierConfiguration.UserName = endpointSettingsNode.GetAttributeString(Configurations.Interfaces.Nodes.DdcNode.EndpointSettingsNode.UserName, false, classifierConfiguration.UserName);
					classifierConfiguration.Host = endpointSettingsNode.GetAttributeString(Configurations.Interfaces.Nodes.DdcNode.EndpointSettingsNode.Host, false, classifierConfiguration.Host);
				}
			}

			using (var dataClassificationConfigurationNode = collectorsNode?.CheckChildByName(SpaOnlineCollectorNode.DataClassificationConfiguration.ClassifierConfiguration.Name))
			{
				if (dataClassificationConfigurationNode != null)
				{
					classifierConfiguration.Enabled = dataClassificationConfigurationNode.GetAttributeBool(SpaOnlineCollectorNode.DataClassificationConfiguration.ClassifierConfiguration.Enabled, false, classifierConfiguration.Enabled);
					classifierConfiguration.UseRestApi = dataClassificationConfigurationNode.GetAttributeBool(SpaOnlineCollectorNode.DataClassificationConfiguration.ClassifierConfiguration.UseRestApi, false, classifierConfiguration.UseRestApi);
					// The current timeout is truncated to whole seconds for the fallback and
					// converted back by ToTimeSpan; e.g. a configured 45 gives 45 seconds, while
					// -1 keeps the previous TimeSpan unchanged.
					classifierConfiguration.ReceiveClassifiedPackTimeout = ToTimeSpan(
						dataClassificationConfigurationNode.GetAttributeInt32(SpaOnlineCollectorNode.DataClassificationConfiguration.ClassifierConfiguration.ReceiveClassifiedPackTimeoutSeconds, false, (int)classifierConfiguration.ReceiveClassifiedPackTimeout.TotalSeconds),
						classifierConfiguration.ReceiveClassifiedPackTimeout);
					
					// Retry settings live in a further child; Count and DelayMultiplier fall back
					// through ?? when it is absent, while DelaySeconds is guarded by an explicit
					// null check.
					using (var retryNode = dataClassificationConfigurationNode?.CheckChildByName(SpaOnlineCollectorNode.DataClassificationConfiguration.ClassifierConfiguration.ReceiveClassificationRetryConfiguration.Name))
					{
						// Count and DelayMultiplier are stored as plain integers with no range
						// check, so zero or negative values pass through as read.
						classifierConfiguration.RetryConfiguration.Count = retryNode?.GetAttributeInt32(SpaOnlineCollectorNode.DataClassificationConfiguration.ClassifierConfiguration.ReceiveClassificationRetryConfiguration.Count, false, classifierConfiguration.RetryConfiguration.Count) ??
																	classifierConfiguration.RetryConfiguration.Count;
						classifierConfiguration.RetryConfiguration.DelayMultiplier = retryNode?.GetAttributeInt32(SpaOnlineCollectorNode.DataClassificationConfiguration.ClassifierConfiguration.ReceiveClassificationRetryConfiguration.DelayMultiplier, false, classifierConfiguration.RetryConfiguration.DelayMultiplier) ??
																			 classifierConfiguration.RetryConfiguration.DelayMultiplier;
						if (retryNode != null)
						{
							classifierConfiguration.RetryConfiguration.DelaySeconds =
								ToTimeSpan(
									retryNode.GetAttributeInt32(SpaOnlineCollectorNode.DataClassificationConfiguration.ClassifierConfiguration.ReceiveClassificationRetryConfiguration.DelaySeconds, false, (int)classifierConfiguration.RetryConfiguration.DelaySeconds.TotalSeconds),
									classifierConfiguration.RetryConfiguration.DelaySeconds);
						}
					}
				}
			}
		}

		/// <summary>
		/// Each of the four string settings is replaced only when the REST API child exists;
		/// otherwise the RestApiDcReceiverConfiguration keeps its constructed values.
		/// </summary>
		private static void ReadRestApiConfiguration(IACNode node, RestApiDcReceiverConfiguration configuration)
		{
			var c = Throw.IfNullElseReturn(configuration, "configuration");
			using (var restApi = node?.CheckChildByName(SpaOnlineCollectorNode.DataClassificationConfiguration.RestApiDcReceiverSettings.Name))
			{
				if (restApi != null)
				{
					configuration.Account = restApi.GetAttributeString(SpaOnlineCollectorNode.DataClassificationConfiguration.RestApiDcReceiverSettings.Account,
						false,
						configuration.Account);

					configuration.Password = restApi.GetAttributeString(SpaOnlineCollectorNode.DataClassificationConfiguration.RestApiDcReceiverSettings.Password,
						false,
						configuration.Password);

					configuration.Domain = restApi.GetAttributeString(SpaOnlineCollectorNode.DataClassificationConfiguration.RestApiDcReceiverSettings.Domain,
						false,
						configuration.Domain);

					configuration.ServerUrl = restApi.GetAttributeString(SpaOnlineCollectorNode.DataClassificationConfiguration.RestApiDcReceiverSettings.ServerUrl,
						false,
						configuration.ServerUrl);
				}
			}
		}

		/// <summary>
		/// Reads the health log settings; ErrorRetention is configured in minutes while the receive
		/// timeout and retry delay are in seconds.
		/// </summary>
		private static void ReadLogConfiguration(IACNode node, HealthLogConfiguration configuration)
		{
			var c = Throw.IfNullElseReturn(configuration, "configuration");

			using (var logNode = node?.CheckChildByName(SpaOnlineCollectorNode.DataClassificationConfiguration.HealthLogConfiguration.Name))
			{
				if (logNode != null)
				{
					configuration.ReceiveErrorsTimeout = ToTimeSpan(
						logNode.GetAttributeInt32(SpaOnlineCollectorNode.DataClassificationConfiguration.HealthLogConfiguration.ReceiveErrorsTimeoutSeconds, false, (int)configuration.ReceiveErrorsTimeout.TotalSeconds),
						configuration.ReceiveErrorsTimeout);

					// ToMinutesTimeSpan is used here, so a configured 60 means one hour, not one
					// minute.
					configuration.ErrorRetention = ToMinutesTimeSpan(
						logNode.GetAttributeInt32(SpaOnlineCollectorNode.DataClassificationConfiguration.HealthLogConfiguration.ErrorRetentionMinutes, false, (int)configuration.ErrorRetention.TotalMinutes),
						configuration.ErrorRetention);

					// Unlike the classifier retry block, a missing retry node ends the method
					// early; the timeout and retention above are already assigned by then.
					using (var retryNode = logNode.CheckChildByName(SpaOnlineCollectorNode.DataClassificationConfiguration.HealthLogConfiguration.ReceiveErrorsRetryConfiguration.Name))
					{
						if (retryNode == null)
						{
							// Returning from inside the nested using blocks still disposes both
							// retryNode and logNode, as C# guarantees for using.
							return;
						}

						configuration.RetryConfiguration.Count =
							retryNode.GetAttributeInt32(SpaOnlineCollectorNode.DataClassificationConfiguration.HealthLogConfiguration.ReceiveErrorsRetryConfiguration.Count, false, configuration.RetryConfiguration.Count);
						configuration.RetryConfiguration.DelayMultiplier =
							retryNode.GetAttributeInt32(SpaOnlineCollectorNode.DataClassificationConfiguration.HealthLogConfiguration.ReceiveErrorsRetryConfiguration.DelayMultiplier, false, configuration.RetryConfiguration.DelayMultiplier);
						configuration.RetryConfiguration.DelaySeconds = ToTimeSpan(
							retryNode.GetAttributeInt32(SpaOnlineCollectorNode.DataClassificationConfiguration.HealthLogConfiguration.ReceiveErrorsRetryConfiguration.DelaySeconds, false,
								(int)configuration.RetryConfiguration.DelaySeconds.TotalSeconds),
							configuration.RetryConfiguration.DelaySeconds);
					}
				}
			}
		}

		/// <summary>
		/// Reads the receiver settings; the child node is disposed in the finally block, so the
		/// early return for a missing node still reaches that cleanup.
		/// </summary>
		private static void ReadReceiverConfiguration(IACNode node, DcReceiverConfiguration receiverConfiguration, ILog logger)
		{
			var c = Throw.IfNullElseReturn(receiverConfiguration, "receiverConfiguration");

			var receiverSettingsNode = node?.CheckChildByName(SpaOnlineCollectorNode.DataClassificationConfiguration.DcReceiverSettings.Name);
			try
			{
				if (receiverSettingsNode == null)
				{
					return;
				}

				// ReConsumeInterval and the other interval and retention values below are
				// configured in seconds; a negative value keeps the default set by SetDefault.
				receiverConfiguration.Settings.ReConsumeInterval = ToTimeSpan(
					receiverSettingsNode.GetAttributeInt32(SpaOnlineCollectorNode.DataClassificationConfiguration.DcReceiverSettings.ReConsumeIntervalSeconds, false, (int)receiverConfiguration.Settings.ReConsumeInterval.TotalSeconds),
					receiverConfiguration.Settings.ReConsumeInterval);

				// Page and batch sizes are copied as read, without a range check, so zero or
				// negative values pass through.
				receiverConfiguration.Settings.DocumentReadPageSize = receiverSettingsNode.GetAttributeInt32(SpaOnlineCollectorNode.DataClassificationConfiguration.DcReceiverSettings.DocumentReadPageSize, false, receiverConfiguration.Settings.DocumentReadPageSize);
				receiverConfiguration.Settings.DocumentStoreBatchSize = receiverSettingsNode.GetAttributeInt32(SpaOnlineCollectorNode.DataClassificationConfiguration.DcReceiverSettings.DocumentStoreBatchSize, false,
					receiverConfiguration.Settings.DocumentStoreBatchSize);
				receiverConfiguration.Settings.DocumentRemoveBatchSize = receiverSettingsNode.GetAttributeInt32(SpaOnlineCollectorNode.DataClassificationConfiguration.DcReceiverSettings.DocumentRemoveBatchSize, false,
					receiverConfiguration.Settings.DocumentRemoveBatchSize);
				receiverConfiguration.Settings.DocumentSearchBatchSize = receiverSettingsNode.GetAttributeInt32(SpaOnlineCollectorNode.DataClassificationConfiguration.DcReceiverSettings.DocumentSearchBatchSize, false,
					receiverConfiguration.Settings.DocumentSearchBatchSize);
				// The ratio is configured as a whole-number percentage but stored as a fraction;
				// the existing fraction is scaled by 100 and truncated to build the fallback, so
				// 0.5 becomes 50.
				var vacuumRatio =
					receiverSettingsNode.GetAttributeInt32(SpaOnlineCollectorNode.DataClassificationConfiguration.DcReceiverSettings.VacuumRatio, false, (int)(receiverConfiguration.Settings.VacuumRatio * 100D));
				// Only 0 to 100 inclusive is accepted: 25 gives 0.25, while 150 or -5 is logged
				// and the existing ratio stays in place.
				if (vacuumRatio >= 0 && vacuumRatio <= 100)
				{
					receiverConfiguration.Settings.VacuumRatio = vacuumRatio / 100D;
				}
				else
				{
					logger.Info(string.Format($"Unknown vacuum ratio value {vacuumRatio}. Will use default"));
				}

				receiverConfiguration.Settings.EmptySourceReadInterval = ToTimeSpan(
					receiverSettingsNode.GetAttributeInt32(SpaOnlineCollectorNode.DataClassificationConfiguration.DcReceiverSettings.EmptySourceReadIntervalSeconds, false, (int)receiverConfiguration.Settings.EmptySourceReadInterval.TotalSeconds),
					receiverConfiguration.Settings.EmptySourceReadInterval);

				receiverConfiguration.Settings.SourceListUpdateInterval = ToTimeSpan(
					receiverSettingsNode.GetAttributeInt32(SpaOnlineCollectorNode.DataClassificationConfiguration.DcReceiverSettings.SourceListUpdateIntervalSeconds, false, (int)receiverConfiguration.Settings.SourceListUpdateInterval.TotalSeconds),
					receiverConfiguration.Settings.SourceListUpdateInterval);

				receiverConfiguration.Settings.OldDataRetention = ToTimeSpan(
					receiverSettingsNode.GetAttributeInt32(SpaOnlineCollectorNode.DataClassificationConfiguration.DcReceiverSettings.OldDataRetentionSeconds, false, (int)receiverConfiguration.Settings.OldDataRetention.TotalSeconds),
					receiverConfiguration.Settings.OldDataRetention);

				receiverConfiguration.Settings.OldDataDeleteInterval = ToTimeSpan(
					receiverSettingsNode.GetAttributeInt32(SpaOnlineCollectorNode.DataClassificationConfiguration.DcReceiverSettings.OldDataDeleteIntervalSeconds, false, (int)receiverConfiguration.Settings.OldDataDeleteInterval.TotalSeconds),
					receiverConfiguration.Settings.OldDataDeleteInterval);

				// DbExclusiveLock is the only boolean in this block and has no further validation.
				receiverConfiguration.Settings.DbExclusiveLock = receiverSettingsNode.GetAttributeBool(SpaOnlineCollectorNode.DataClassificationConfiguration.DcReceiverSettings.DbExclusiveLock, false, receiverConfiguration.Settings.DbExclusiveLock);
			}
			finally
			{
				receiverSettingsNode?.Dispose();
			}
		}

		/// <summary>
		/// Converts seconds to a TimeSpan, treating any negative input as "use the default": 0
		/// gives TimeSpan.Zero, 30 gives 30 seconds, -1 returns defaultValue.
		/// </summary>
		private static TimeSpan ToTimeSpan(int value, TimeSpan defaultValue)
		{
			return value >= 0 ? TimeSpan.FromSeconds(value) : defaultValue;
		}

		/// <summary>
		/// Same rule as ToTimeSpan but in minutes, so 5 gives five minutes and a negative value
		/// returns defaultValue.
		/// </summary>
		private static TimeSpan ToMinutesTimeSpan(int value, TimeSpan defaultValue)
		{
			return value >= 0 ? TimeSpan.FromMinutes(value) : defaultValue;
		}
	}
}
