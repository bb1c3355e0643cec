/*
 * Entry point that parses startup options and runs the SPA host either as a Windows service or in
 * a console window. Both paths share one cancellation token source and one lock policy, which are
 * disposed once hosting returns.
 */
using System;
using System.Threading;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Core.Data.Logging;
using Ellavan.Spa.Common.Core.Properties;
using Ellavan.Spa.Common.Core.Services.Wrappers;
using Ellavan.Spa.Core;
using Ellavan.Spa.Core.Configurations;
using Ellavan.Spa.Services.SpaServiceHost.HostManagement;
using Ellavan.Spa.Services.SpaServiceHost.Services;
using System.ServiceProcess;
using ConsoleWindow = Ellavan.Spa.Common.Core.Services.Wrappers.ConsoleWindow;
using Ellavan.AuditCore.Services;

namespace Ellavan.Spa.Services.SpaServiceHost
{
    class Program
    {
        static void Main(string[] args)
        {
            try
            {
                // Any exception during startup, including bad arguments, is written to the error
                // stream by the catch below and the process exits with a failure code.
                var startupOptions = StartupOptions.Parse(args);
                var cancellationTokenSource = new CancellationTokenSource();

                using (cancellationTokenSource)
                {
                    var lockPolicy = HostConfigurationManagerFactory.GetDefaultLockPolicy();
                    // The lock policy is passed to the host configuration manager in either mode
                    // and disposed only after hosting has finished.
                    using (lockPolicy)
                    {
                        if (!startupOptions.IsConsole)
                            HostStartupAsService(lockPolicy, cancellationTokenSource);
                        else
                            HostStartupAsConsole(lockPolicy, cancellationTokenSource);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
                Environment.ExitCode = 1;
                return;
            }
        }

        private static void HostStartupAsService(ILockPolicy lockPolicy, CancellationTokenSource cancellationTokenSource)
        {
            // The command provider created here is the one shared between the host management
            // endpoint and the proxy built inside HostWindowsService.
            var cp = new HostManagementCommandProvider();

            // ServiceBase.Run blocks until the service stops. Setting AutoLog to false turns off
            // the built-in event log entries for start and stop; the service writes its own start
            // and stop messages through its logger.
            ServiceBase.Run(new ServiceBase[]
		        {
                    new HostWindowsService(cp, lockPolicy, cancellationTokenSource) { AutoLog = false }
                });
        }

        private static void HostStartupAsConsole(ILockPolicy lockPolicy, CancellationTokenSource cancellationTokenSource)
        {
            using (var consoleWindow = new ConsoleWindow())
            {
                // Initialization runs before the console window opens and before the host
                // configuration is read.
                StartUtils.Init();
                consoleWindow.Open();
                var hostConfigurationManager =
                  StartUtils.GetHostConfigurationManager(lockPolicy);

                var errorsIntervalToThrottle = StartUtils.GetErrorsThrotlingInterval();
                var eventLogFactory = StartUtils.GetEventLogFactory(errorsIntervalToThrottle);
                var sitEventLogFactory = StartUtils.GetSitEventLogFactory();
                var pingConfiguration = StartUtils.GetTaskServicePingConfiguration();
                // Console mode passes null as the command provider, so force-collect requests have
                // no path to this proxy.
                using (var proxy = new ServiceHostProxy(
                    hostConfigurationManager,
                    eventLogFactory, sitEventLogFactory, pingConfiguration,
                    null,
                    errorsIntervalToThrottle,
                    cancellationTokenSource.Token
                  ))
                {
                    try
                    {
                        proxy.Open();

                        Console.WriteLine(Resources.PressAnyKeyMessage);
                        Console.ReadKey();
                        // The token is cancelled before Close so work watching it begins stopping,
                        // and Close then waits up to thirty seconds.
                        cancellationTokenSource.Cancel();
                        proxy.Close(new TimeSpan(0, 0, 30));
                        return;
                    }
                    catch (System.TimeoutException ex)
                    {
                        Console.WriteLine(ex.Message);
                        Console.ReadKey();
                        return;
                    }
                }
            }
        }
    }
}
