/*
 * Applies the requested administrator audit log settings to Exchange. The Configuration
 * parameter's first child becomes the applied configuration. The domain's Exchange servers are
 * tried in turn until one loads, takes the converted settings and saves. An empty response comes
 * back on success or when no server exists, and the last error is thrown if every server fails.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;

using Ellavan.AuditCore;
using Ellavan.Common.ActiveDirectory;
using Ellavan.Common.ExchangeServer.AdministratorAuditLogging;
using Ellavan.Common.Messaging;
using Ellavan.Common.Services;

namespace Ellavan.ADA.PreflightAudit.Handler
{
	public class SetAuditLogCommandHandler : CommandHandler
	{
		protected override DataResponse CreateResponseCore(Command command, System.Threading.CancellationToken cancellationToken)
		{
			System.Net.NetworkCredential credential = null;

			string domainName = command.Parameters.First(p => p.Name.EqualsOrdinalIgnoreCase("DomainName")).Value.ToString();
			System.Net.NetworkCredential commandParamCredential = CredentialManager.GetCredential(command.Parameters.First(p => p.Name.EqualsOrdinalIgnoreCase("CredentialUsername")).Value as IACNode);
			if (commandParamCredential != null)
			{
				credential = commandParamCredential;
			}

			// Only the first child of the Configuration node is used, picked by index 0.
			AuditConfiguration auditConfiguration = AuditConfigurationConverter.GetAppliedConfiguration((command.Parameters.First(p => p.Name.EqualsOrdinalIgnoreCase("Configuration")).Value as IACNode).GetChildByIndex(0u));

			Collection<Ellavan.Common.ActiveDirectory.ExchangeServer> exchangeServers = ExchangeServerLocator.GetExchangeServers(domainName, credential);

			Exception lastException = null;

			if (exchangeServers.Any())
			{
				foreach (Ellavan.Common.ActiveDirectory.ExchangeServer exchangeServer in exchangeServers)
				{
					try
					{
						using (AdminAuditLogConfigManager adminAuditLogConfigManager = new AdminAuditLogConfigManager(exchangeServer.Name, credential))
						{

							// Load runs first so that Settings holds the server's values before
							// Convert writes the configuration into them and Save sends them back.
							adminAuditLogConfigManager.Load();
							AuditLogSettingsConverter.Convert(adminAuditLogConfigManager.Settings, auditConfiguration);

							adminAuditLogConfigManager.Save();

							// One successful save ends the handler, so the other servers are not
							// written.
							return new DataResponse(null);

						}
					}
					catch (Exception exception)
					{
						// A failing server is logged as a warning and the next one is tried.
						lastException = exception;
						Trace.TraceWarning("Received an exception from Exchange server {0}: {1}.", exchangeServer.Name, exception);
					}
				}

				// Reached only when every server threw, so lastException is non-null here.
				throw new AuditConfigurationException(string.Format(Properties.Resources.ErrorWriteAdminAuditLogSettings, lastException.Message), lastException);
			}
			else
			{
				// With no Exchange servers found, nothing is written and no error is raised.
				return new DataResponse(null);
			}
		}
	}
}
