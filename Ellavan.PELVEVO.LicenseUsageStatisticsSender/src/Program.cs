/*
 * Runs the statistics send once per process start. It sets the security protocol and starts
 * tracing, then keeps a once-a-minute alive stamp running while it optionally waits and then
 * sends. GetLicenseSender wires the configuration reader, the XML configurator and the request
 * sender into one LicenseUsageStatisticsSender. The registry accessor feeds the delay option, the
 * instance identifier and the URL resolver. Success is recorded only after Send returns; a
 * SendLicenseException is traced, recorded and rethrown, while any other exception is only traced.
 */
using EllaVan.ChangeReporterConfigurator;
using EllaVan.CommonHelper.ServicePointManager;
using EllaVan.CommonHelper.Tracing;
using Ellavan.PELVEVO.LicenseUsageStatisticsSender.ConfigurationAccessors;
using Ellavan.PELVEVO.LicenseUsageStatisticsSender.Models;
using Ellavan.PELVEVO.LicenseUsageStatisticsSender.Services;
using Ellavan.PELVEVO.LicenseUsageStatisticsSender.Services.Reader;
using Ellavan.PELVEVO.LicenseUsageStatisticsSender.Services.Sender;
using Ellavan.PELVEVO.LicenseUsageStatisticsSender.Services.XmlConfigurator;
using System;
using System.Diagnostics;
using System.Threading;

namespace Ellavan.PELVEVO.LicenseUsageStatisticsSender
{
	public static class Program
	{
		public static void Main()
		{
			// This is called first so the setting is in place for every request made later in this
			// run.
			ServicePointManagerHelper.SetSecurityProtocolTls12();
			PELVEVOTraceHelper.InitTracing(null);
			ConfigurationAccessors.RegistryConfigurationAccessor registryConfigurationAccessor = new ConfigurationAccessors.RegistryConfigurationAccessor();
			// The same registry accessor instance is later passed to the delay check and to the
			// sender construction.
			Ellavan.PELVEVO.LicenseUsageStatisticsSender.Services.Sender.ErrorHandler errorHandler = new Ellavan.PELVEVO.LicenseUsageStatisticsSender.Services.Sender.ErrorHandler(registryConfigurationAccessor, new EllaVan.ChangeReporterConfigurator.EllavanEventLogger());
			try
			{
				Trace.TraceInformation(ResourceStringDecoder.LookupString(1677148077));
				// With a due time of zero, SignalAlive runs at once and then every minute on a
				// pool thread while the using block runs. Disposing the timer at the end of the
				// block stops further ticks, so the stamp covers both the optional delay and the
				// send. If the status constructor fails, the generic catch below handles it.
				using (Timer timer = new Timer(new LicenseUsageStatisticsStatus(Ellavan.AuditCore.ConfigServerFactory.GetInstance()).SignalAlive, null, TimeSpan.Zero, TimeSpan.FromMinutes(1.0)))
				{
					Program.WaitIfNeed(registryConfigurationAccessor);
					Program.Send(registryConfigurationAccessor, errorHandler);
				}
			}
			catch (SendLicenseException exception)
			{
				Trace.TraceError(ResourceStringDecoder.LookupString(1677148098), exception);
				errorHandler.WriteError(exception);
				// Rethrowing ends the run with the failure after the error has been written.
				// Exceptions of any other type are caught below and swallowed, and Main then
				// returns normally.
				throw;
			}
			catch (Exception exception2)
			{
				Trace.TraceError(ResourceStringDecoder.LookupString(1677147671), exception2);
			}
			finally
			{
				// This is traced on every exit path, including the rethrow.
				Trace.TraceInformation(ResourceStringDecoder.LookupString(1677147736));
			}
		}

		private static void WaitIfNeed(Ellavan.PELVEVO.LicenseUsageStatisticsSender.ConfigurationAccessors.IConfigurationAccessor configurationAccessor)
		{
			// When the delay option is off, the send starts immediately.
			if (!StartDelayOptionAccessor.IsEnabled(configurationAccessor))
			{
				return;
			}
			new StartDelayer().Delay();
		}

		private static void Send(Ellavan.PELVEVO.LicenseUsageStatisticsSender.ConfigurationAccessors.IConfigurationAccessor configurationAccessor, Ellavan.PELVEVO.LicenseUsageStatisticsSender.Services.Sender.IErrorHandler errorHandler)
		{
			Program.GetLicenseSender(configurationAccessor).Send();
			// This is reached only if Send returns without throwing, so a failed send never
			// records success.
			errorHandler.WriteSuccess();
		}

		private static Ellavan.PELVEVO.LicenseUsageStatisticsSender.Services.Sender.LicenseUsageStatisticsSender GetLicenseSender(Ellavan.PELVEVO.LicenseUsageStatisticsSender.ConfigurationAccessors.IConfigurationAccessor configurationAccessor)
		{
			EllaVan.ChangeReporterConfigurator.IConfigStoreService configStoreService = Program.GetConfigStoreService();
			MspAuditCoreConfigurationReader mspAuditCoreConfigurationReader = new MspAuditCoreConfigurationReader();
			// This single TrialLicenseService instance is shared by the configuration reader and
			// the sender.
			TrialLicenseService trialLicenseService = new TrialLicenseService(Ellavan.AuditCore.ConfigServerFactory.GetInstance());
			LicenseConfigurationReader service = new LicenseConfigurationReader(configStoreService, mspAuditCoreConfigurationReader, trialLicenseService);
			XmlLicenseUsageConfigurator xmlLicenseUsageConfigurator = new XmlLicenseUsageConfigurator(new InstanceIdentifierReader(configurationAccessor));
			RequestSender sender = new RequestSender(new UrlResolver(configurationAccessor));
			return new Ellavan.PELVEVO.LicenseUsageStatisticsSender.Services.Sender.LicenseUsageStatisticsSender(service, xmlLicenseUsageConfigurator, sender, trialLicenseService);
		}

		private static EllaVan.ChangeReporterConfigurator.IConfigStoreService GetConfigStoreService()
		{
			EllaVan.ChangeReporterConfigurator.IConfigStoreService result;
			try
			{
				Trace.TraceInformation(ResourceStringDecoder.LookupString(1677147890));
				ConfigStoreServiceFacade configStoreServiceFacade = new ConfigStoreServiceFacade();
				Trace.TraceInformation(ResourceStringDecoder.LookupString(1677147841));
				result = configStoreServiceFacade;
			}
			catch (Exception ex)
			{
				var format = ResourceStringDecoder.LookupString(1677147402);
				Trace.TraceError(format, ex);
				// Rethrown after tracing so that Main's handlers decide how the run ends.
				throw;
			}
			return result;
		}
	}
}
