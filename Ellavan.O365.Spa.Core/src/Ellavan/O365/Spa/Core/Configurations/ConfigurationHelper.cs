/*
 * Fills an O365 collector configuration object from a tree of configuration nodes, and builds the
 * account for a collector item from either user or app credentials. The public Load reads the
 * managed object's Enabled flag, lets the base helper load the report settings, then opens the
 * collector node and walks down to the item that matches the account name. From that item it reads
 * the tenant name, the account, the admin URL and the certificate settings. Audit, request and
 * app-property settings come from sibling nodes of the collector. Custom certificate locations are
 * merged last, from a product-wide settings path on the config server.
 */
using System;
using Ellavan.AuditCore;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Configurations.Nodes;
using Ellavan.O365.Spa.Core.Configurations.Interfaces;
using static Ellavan.O365.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems;
using Ellavan.O365.Spa.Core.Configurations.Nodes;
using Ellavan.Spa.Common.Core.Configurations;
using Account = Ellavan.Spa.Common.Account;
using AccountInfo = Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes.AccountInfo;
using AppAccountInfo = Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes.AppAccountInfo;
using Item = Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes.ManagedObjects.Item;
using SPAConfiguration = Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems.SpaCollectorNode.ScopeItems.Item.SPAConfiguration;
using ICollectorNode = Ellavan.O365.Spa.Core.Configurations.Nodes.ICollectorNode;
using IManagedObjectNode = Ellavan.O365.Spa.Core.Configurations.Nodes.IManagedObjectNode;

namespace Ellavan.O365.Spa.Core.Configurations {
	/// <summary>
	/// Extends the common helper with O365-specific loading; most readers pass the current field
	/// value back in, so a missing optional attribute leaves that field unchanged.
	/// </summary>
	public class ConfigurationHelper : Ellavan.Spa.Common.Core.Configurations.ConfigurationHelper {
		/// <summary>
		/// Gets the account
		/// </summary>
		/// <param name="source">The source</param>
		/// <returns>Account</returns>
		public override Account GetAccount(ICollectorItemNode source) {
			if (source == null) {
				throw new ArgumentNullException("source");
			} // if

			Account result;
			CredentialsType credentialsType = source.GetCredentialsType();
			switch (credentialsType) {
				case CredentialsType.User:
					using (IACNode accountInfoNode = source.GetAccountInfoNode()) {
						result = GetUserAccountCore(accountInfoNode, AccountInfo.GetDefault());
					}
					break;
				case CredentialsType.App:
					using (IACNode accountInfoNode = source.GetAppAccountInfoNode()) {
						result = GetAppAccountCore(accountInfoNode, AppAccountInfo.GetDefault());
					}
					break;
				default:
					throw new ArgumentException(String.Format(Product.Formatter.SH(17507), credentialsType));
			}

			return result;
		}

		/// <summary>
		/// Loads the configuration
		/// </summary>
		/// <param name="source">The source</param>
		/// <param name="account">The account</param>
		/// <param name="configuration">The configuration</param>
		/// <param name="itemsRequired">Indicates whether items are required</param>
		public void Load(IManagedObjectNode source, Interfaces.Configuration configuration, string account, bool itemsRequired = true) {
			if (source == null) {
				throw new ArgumentNullException("source");
			} // if

			if (configuration == null) {
				throw new ArgumentNullException("configuration");
			} // if

			// The managed object's own Enabled attribute is read first; a false value here cannot
			// be turned back to true by the collector node later.
			using (IACNode node = source.GetNode()) {
				configuration.Enabled = node.GetAttributeBool(Item.Enabled, itemsRequired, configuration.Enabled);
			} // using

			// Report settings are loaded by the base class before the collector subtree is walked.
			base.Load(source, configuration.ReportConfiguration);

			// The wrapped collector node is disposed when this using block ends, so every
			// collector read happens inside it.
			using (ICollectorNode collectorNode = new Nodes.CollectorNode2(source.GetSpaOnlineCollectorNode(true), true)) {
				Configuration(collectorNode, configuration, account, itemsRequired);
			} // using
		}

		private void Configuration(ICollectorNode collectorNode, Interfaces.Configuration configuration, string account, bool itemsRequired) {
			if (configuration == null) {
				throw new ArgumentNullException("configuration");
			} // if

			if (collectorNode == null) {
				throw new ArgumentNullException("collectorNode");
			} // if

			configuration.CollectWorkstation = CollectWorkstation(collectorNode, itemsRequired, configuration.CollectWorkstation);

			using (IACNode node = collectorNode.GetNode()) {
				// The collector's Enabled flag is consulted only while the configuration is still
				// enabled, so a false from an earlier level wins.
				if (configuration.Enabled) {
					configuration.Enabled = node.GetAttributeBool(SpaOnlineCollectorNode.Enabled, itemsRequired, configuration.Enabled);
				} // if

				// Unlike its neighbours, this uses a fixed default of true instead of the current
				// value, so any earlier AutomaticAuditConfiguration is overwritten.
				configuration.AutomaticAuditConfiguration = node.GetAttributeBool(SpaOnlineCollectorNode.AutoAudit, false, true);
				configuration.SynchronizeTimePeriod = node.GetAttributeTimeSpan(SpaOnlineCollectorNode.SynchronizeTimePeriod, false, configuration.SynchronizeTimePeriod);
				configuration.SynchronizationTaskWaitTimeout = node.GetAttributeTimeSpan(SpaOnlineCollectorNode.SynchronizationTaskWaitTimeout, false, configuration.SynchronizationTaskWaitTimeout);
				// Selects the item node whose value matches the account and loads tenant, account,
				// connection and certificate settings from it.
				Load(collectorNode, configuration, account, itemsRequired);
			} // using

			Configuration(collectorNode, configuration.AuditConfiguration, itemsRequired);
			Configuration(collectorNode, configuration.RequestConfiguration);
			Configuration(collectorNode, configuration.AppProperties);
			// Runs after the item's certificate attributes have been read, and adds the
			// product-wide custom certificate entries to the same CertificateSettings.
			ParsingCustomCertificates(configuration.CertificateSettings);
		}

		private void Load(ICollectorNode collectorNode, Interfaces.Configuration configuration, string account, bool itemsRequired) {
			// When no item node is found for the account, nothing is loaded and the configuration
			// keeps its current values.
			using (IACNode node = Ellavan.Spa.Common.Core.Configurations.ConfigurationHelper.GetItemNode(collectorNode, account, itemsRequired)) {
				if (node != null) {
					Load(node, configuration);
				} // if
			} // using
		}

		private void Load(IACNode node, Interfaces.Configuration configuration) {
			using (CollectorItemNode2 accountNode = new CollectorItemNode2(node, false)) {
				// The item's value is taken as the tenant name.
				configuration.UserTenantName = accountNode.ItemValue;
				Load(accountNode, configuration.Account);
				LoadConnectionConfiguration(node, configuration);
				LoadStateInTimeReporting(node, configuration);
			} // using
		}

		private void LoadStateInTimeReporting(IACNode node, Interfaces.Configuration configuration) {
			// Walks SPOConfiguration, then StateInTimeReporting, then CertificateConfiguration. A
			// missing level at any depth leaves all four certificate fields as they were.
			using (IACNode spoConfiguration = node.CheckChildByName(SpaOnlineCollectorNode.SPOConfiguration.Name)) {
				if (spoConfiguration != null) {
					using (IACNode stateInTimeReporting = spoConfiguration.CheckChildByName(SPAConfiguration.StateInTimeReporting.Name)) {
						if (stateInTimeReporting != null) {
							using (IACNode certConfiguration = stateInTimeReporting.CheckChildByName(SPAConfiguration.StateInTimeReporting.CertificateConfiguration.Name)) {
								if (certConfiguration != null) {
									configuration.CertificateSettings.CertAppId = certConfiguration.GetAttributeString(SPAConfiguration.StateInTimeReporting.CertificateConfiguration.CertAppId, false, configuration.CertificateSettings.CertAppId);
									configuration.CertificateSettings.CertAppName = certConfiguration.GetAttributeString(SPAConfiguration.StateInTimeReporting.CertificateConfiguration.CertAppName, false, configuration.CertificateSettings.CertAppName);
									configuration.CertificateSettings.CertExpired = certConfiguration.GetAttributeInt32(SPAConfiguration.StateInTimeReporting.CertificateConfiguration.CertExpired, false, configuration.CertificateSettings.CertExpired);
									configuration.CertificateSettings.CertExpiredGap = certConfiguration.GetAttributeInt32(SPAConfiguration.StateInTimeReporting.CertificateConfiguration.CertExpiredGap, false, configuration.CertificateSettings.CertExpiredGap);
								} // if
							} // using
						} // if
					} // using
				} // if
			} // using
		}

		private void ParsingCustomCertificates(CertificateSettings certificateSettings) {
			// The settings path is Root, then CollectorsSettings, then the product's audit-system
			// id as a string, so each product reads its own subtree.
			Guid productId = ProductInfo.Get().AuditSystemId;
			IConfigServer configServer = ConfigServerFactory.GetInstance();
			string certificatesPath = NodeExtensions.BuildPath(new[] {
				Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes.Root.Name,
				Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes.Root.CollectorsSettings.Name,
				productId.ToString() });
			using (IACNode productNode = configServer.RetrieveByPathIfExists(certificatesPath)) {
				if (productNode != null) {
					using (IACNode sitConfiguration = productNode.CheckChildByName(Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes.Root.CollectorsSettings.SpaCollectorSettingsNode.SpaSitConfiguration.Value)) {
						if (sitConfiguration != null) {
							using (IACNode certificates = sitConfiguration.CheckChildByName(Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes.Root.CollectorsSettings.SpaCollectorSettingsNode.SpaSitConfiguration.CustomCertificatesName))
							{
								if (certificates != null)
								{
									// Each child of the custom-certificates node is one entry,
									// keyed by the child's name.
									foreach (IACNode childNode in certificates.GetChildNodes())
									{
										if (childNode != null)
										{
											IACNode customCertificateNode = childNode;
											try
											{
												IACNodeAttribute serialAttribute = childNode.CheckAttribute(Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes.Root.CollectorsSettings.SpaCollectorSettingsNode.SpaSitConfiguration.CustomCertificatesSerialName);
												// A child without a string serial or string
												// store-name attribute is skipped. The finally block
												// still disposes it when continue leaves the try.
												if (serialAttribute == null || serialAttribute.ValueType != AttributeType.String)
													continue;

												string serial = serialAttribute.GetString();
												IACNodeAttribute storeNameAttribute = childNode.CheckAttribute(Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes.Root.CollectorsSettings.SpaCollectorSettingsNode.SpaSitConfiguration.CustomCertificatesStoreName);
												if (storeNameAttribute == null || storeNameAttribute.ValueType != AttributeType.String)
													continue;

												string storeName = storeNameAttribute.GetString();
												CertLocation certLocation = new CertLocation();
												certLocation.Serial = serial;
												certLocation.StoreName = storeName;
												// An entry whose name is already in
												// CustomCertificates is replaced rather than added a
												// second time. For example, an existing "A" entry is
												// overwritten by a child named "A" found here.
												if (certificateSettings.CustomCertificates.ContainsKey(childNode.Name))
												{
													certificateSettings.CustomCertificates[childNode.Name] = certLocation;
												}
												else
												{
													certificateSettings.CustomCertificates.Add(childNode.Name, certLocation);
												}
											}
											finally
											{
												// Each child node is disposed here because the
												// foreach does not dispose the nodes it yields.
												customCertificateNode?.Dispose();
											}
										}
									}
								}
							}
						} // if
					} // using
				} // if
			} // using
		}

		private void LoadConnectionConfiguration(IACNode node, Interfaces.Configuration configuration) {
			// Uses the same SPOConfiguration and StateInTimeReporting path as the certificate
			// reader, but takes only AdminUrl from the ConnectionConfiguration child.
			using (IACNode spoConfiguration = node.CheckChildByName(SpaOnlineCollectorNode.SPOConfiguration.Name)) {
				if (spoConfiguration != null) {
					using (IACNode stateInTimeReporting = spoConfiguration.CheckChildByName(SPAConfiguration.StateInTimeReporting.Name)) {
						if (stateInTimeReporting != null) {
							using (IACNode connectionConfiguration = stateInTimeReporting.CheckChildByName(SPAConfiguration.StateInTimeReporting.ConnectionConfiguration.Name)) {
								if (connectionConfiguration != null) {
									configuration.AdminUrl = connectionConfiguration.GetAttributeString(SPAConfiguration.StateInTimeReporting.ConnectionConfiguration.AdminUrl, false, configuration.AdminUrl);
								} // if
							} // using
						} // if
					} // using
				} // if
			} // using

		}

		/// <summary>
		/// Reads the view-scope Enabled flag when that node exists.
		/// </summary>
		private static void Configuration(ICollectorNode collectorNode, Interfaces.ViewScope viewScope, bool itemsRequired) {
			if (viewScope == null) {
				throw new ArgumentNullException("viewScope");
			} // if

			if (collectorNode == null) {
				throw new ArgumentNullException("collectorNode");
			} // if

			using (IACNode node = collectorNode.GetViewScopeNode(false)) {
				if (node != null) {
					viewScope.Enabled = node.GetAttributeBool(SpaOnlineCollectorNode.AuditConfiguration.View.Enabled, itemsRequired, viewScope.Enabled);
				} // if
				else {
					// Validate is called on a null node reference when a required view-scope node
					// is missing. When items are optional, a missing node is simply skipped and
					// viewScope.Enabled stays as it was.
					if (itemsRequired) {
						((IACNode)null).Validate();
					} // if
				} // else
			} // using
		}

		private static void Configuration(ICollectorNode collectorNode, Interfaces.AuditConfiguration auditConfiguration, bool itemsRequired) {
			if (collectorNode == null) {
				throw new ArgumentNullException("collectorNode");
			} // if

			if (auditConfiguration == null) {
				throw new ArgumentNullException("auditConfiguration");
			} // if

			// The audit configuration currently carries only its view scope, so loading it
			// delegates to the view-scope reader.
			Configuration(collectorNode, auditConfiguration.ViewScope, itemsRequired);
		}

		private static void Configuration(ICollectorNode collectorNode, Interfaces.RequestConfiguration requestConfiguration) {
			if (collectorNode == null) {
				throw new ArgumentNullException("collectorNode");
			} // if

			if (requestConfiguration == null) {
				throw new ArgumentNullException("requestConfiguration");
			} // if

			// All three request settings are optional integers. A missing request-configuration
			// node keeps every current value, and the required flag is always false here, whatever
			// the caller passed.
			using (IACNode node = collectorNode.GetRequestConfigurationNode()) {
				if (node != null) {
					requestConfiguration.RequestDelay = node.GetAttributeInt32(SpaOnlineCollectorNode.RequestConfiguration.RequestDelay, false, requestConfiguration.RequestDelay);
					requestConfiguration.RetryInterval = node.GetAttributeInt32(SpaOnlineCollectorNode.RequestConfiguration.RetryInterval, false, requestConfiguration.RetryInterval);
					requestConfiguration.RetryCount = node.GetAttributeInt32(SpaOnlineCollectorNode.RequestConfiguration.RetryCount, false, requestConfiguration.RetryCount);
				} // if
			} // using
		}

		/// <summary>
		/// Despite the parameter name, this fills the app name and app id from the app-properties
		/// node; both are optional and keep their values when absent.
		/// </summary>
		private static void Configuration(ICollectorNode collectorNode, AppProperties usersProperty) {
			if (collectorNode == null) {
				throw new ArgumentNullException("collectorNode");
			} // if

			if (usersProperty == null) {
				throw new ArgumentNullException("usersProperty");
			} // if

			using (IACNode node = collectorNode.GetAppPropertiesNode()) {
				if (node != null) {
					usersProperty.AppName = node.GetAttributeString(SpaOnlineCollectorNode.SPOAppProperties.AppName, false, usersProperty.AppName);
					usersProperty.AppId = node.GetAttributeString(SpaOnlineCollectorNode.SPOAppProperties.AppId, false, usersProperty.AppId);
				} // if
			} // using
		}
	}
}
