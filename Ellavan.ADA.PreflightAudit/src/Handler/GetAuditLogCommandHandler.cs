/*
 * Answers a preflight query on Exchange administrator audit logging for a domain. It reads the
 * domain, an optional credential and the requested configuration from the command parameters, then
 * locates the domain's Exchange servers. It tries each server in turn until one loads its
 * settings. Expected settings are built from the configuration, adjusted by the server's age limit
 * and log level, and compared with the scanned settings. The result is a node describing what is
 * missing, or null when there is nothing to report or no server exists.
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
	public class GetAuditLogCommandHandler : CommandHandler
	{
		protected override DataResponse CreateResponseCore(Command command, System.Threading.CancellationToken cancellationToken)
		{
			System.Net.NetworkCredential credential = null;

			Trace.TraceInformation("An administrator audit log data preflight request arrived.");

			// First throws if no parameter named DomainName exists (matched without regard to
			// case), and a null Value throws on ToString.
			string domainName = command.Parameters.First(p => p.Name.EqualsOrdinalIgnoreCase("DomainName")).Value.ToString();
			// When GetCredential yields null, credential stays null and is passed that way to the
			// locator and the config manager.
			System.Net.NetworkCredential commandParamCredential = CredentialManager.GetCredential(command.Parameters.First(p => p.Name.EqualsOrdinalIgnoreCase("CredentialUsername")).Value as IACNode);
			if (commandParamCredential != null)
			{
				credential = commandParamCredential;
			}

			AuditConfiguration auditConfiguration = AuditConfigurationConverter.Convert(command.Parameters.First(p => p.Name.EqualsOrdinalIgnoreCase("Configuration")).Value as IACNode);

			Trace.TraceInformation("Scanning Exchange servers audit log settings.");

			Collection<Ellavan.Common.ActiveDirectory.ExchangeServer> exchangeServers = ExchangeServerLocator.GetExchangeServers(domainName, credential);

			Exception lastException = null;

			if (exchangeServers.Any())
			{
				foreach (Ellavan.Common.ActiveDirectory.ExchangeServer exchangeServer in exchangeServers)
				{
					try
					{
						// The using block disposes the manager on both the return path and the
						// exception path.
						using (AdminAuditLogConfigManager adminAuditLogConfigManager = new AdminAuditLogConfigManager(exchangeServer.Name, credential))
						{

							Trace.TraceInformation("Trying to load admin audit log settings for Exchange server {0}.", exchangeServer.Name);
							adminAuditLogConfigManager.Load();


							AdminAuditLogSettings scannedAdminAuditLogSettings = adminAuditLogConfigManager.Settings;

							AdminAuditLogSettings adminAuditLogSettings = new AdminAuditLogSettings();
							// Writes the requested configuration into a fresh settings object; the
							// Set handler makes the same call before saving.
							AuditLogSettingsConverter.Convert(adminAuditLogSettings, auditConfiguration);


							//set max possible from scanned and from configuration
							if (scannedAdminAuditLogSettings.AdminAuditLogAgeLimit > adminAuditLogSettings.AdminAuditLogAgeLimit)
								adminAuditLogSettings.AdminAuditLogAgeLimit = scannedAdminAuditLogSettings.AdminAuditLogAgeLimit;
							// Expected settings take the larger age limit and keep a disabled
							// server disabled: a server limit of 90 days against a configured 30
							// keeps 90.
							if (scannedAdminAuditLogSettings.LogLevel == LogLevel.Disable)
								adminAuditLogSettings.LogLevel = LogLevel.Disable;

							// Both sides go through the same converter, so the comparison sees
							// like shapes.
							AuditConfiguration scannedAuditConfiguration = AuditLogSettingsConverter.Convert(adminAuditLogConfigManager.Settings);
							AuditConfiguration expectedAuditConfiguration = AuditLogSettingsConverter.Convert(adminAuditLogSettings);

							IACNode missingAuditLogSettingsNode = null;
							// The check below reads expectedAuditConfiguration after Diff has run
							// on it.
							AuditConfigurationComparer.Diff(expectedAuditConfiguration, scannedAuditConfiguration, null);

							if (expectedAuditConfiguration.Entries.Any() && expectedAuditConfiguration.Entries.First().Settings.Any())
							{
								missingAuditLogSettingsNode = ACNodeFactory.CreateNode(MappingSchema.DefaultName);
								AuditConfigurationConverter.Convert(missingAuditLogSettingsNode, expectedAuditConfiguration, scannedAuditConfiguration);
							}

							// The first server that loads decides the answer, so any remaining
							// servers are not queried.
							return new DataResponse(missingAuditLogSettingsNode);
						}
					}
					catch (Exception exception)
					{
						Trace.TraceInformation("Received an exception from Exchange server {0}: {1}.", exchangeServer.Name, exception);
						// A failing server is logged and the loop moves on to the next one.
						lastException = exception;
					}
				}


				// Reached only when every server threw, because each pass either returns or sets
				// lastException, so it is never null here.
				throw new AuditConfigurationException(string.Format(Properties.Resources.ErrorReadAdminAuditLogSettings, lastException.Message), lastException);
			}
			else
			{
				// Finding no Exchange server is not an error, and an empty response is returned.
				return new DataResponse(null);
			}

		}

	}
}
