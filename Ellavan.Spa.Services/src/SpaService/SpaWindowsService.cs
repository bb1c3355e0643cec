/*
 * Runs one SPA instance as a Windows service. It gives the WindowsService base a creation policy
 * that builds a ServiceHostProxy only when the policy is invoked. It also wraps the base start,
 * stop and shutdown handling with log messages that carry the instance name. Start errors are
 * logged and reported as false, and stop errors are logged.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using Common.Logging;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Core;
using Ellavan.Spa.Core.Configurations;
using Ellavan.Spa.Core.Services;
using Ellavan.Spa.Services.SpaService.Properties;

namespace Ellavan.Spa.Services.SpaService
{
    public class SpaWindowsService : WindowsService
    {
        private static readonly ILog Log = LogManager.GetCurrentClassLogger();

        private readonly string _instanceName;
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// The base constructor arguments are evaluated before this body runs. A null
        /// cancellationTokenSource therefore throws from CreateHostPolicy before the configuration
        /// null check here is reached.
        /// </summary>
        public SpaWindowsService(SpaServiceConfiguration configuration, HostConfigurationManager<HostItemKey, SpaServiceConfiguration> hostConfigurationManager, TimeSpan serviceTerminateTimeout, CancellationTokenSource cancellationTokenSource) : base(CreateHostPolicy(configuration, hostConfigurationManager, serviceTerminateTimeout, cancellationTokenSource), cancellationTokenSource)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException(@"configuration");
            }
            InitializeComponent();
            // The key's ItemValue names the instance in every log message this class writes.
            _instanceName = configuration.Key.ItemValue;
        }

        protected override void OnStartCore(string[] args)
        {
            Log.Info(GetOnStartCoreStartMessage(_instanceName));
            SystemInfoLogger.LogCommonInfo(ProductInfo.Get());
            base.OnStartCore(args);
            Log.Info(GetOnStartCoreFinishMessage(_instanceName));
        }

        /// <summary>
        /// Logs the exception with the instance name and returns false without rethrowing.
        /// </summary>
        protected override bool HandleStartError(string[] args, Exception exception)
        {
            ExceptionHelper.LogException(Log, exception, GetStartErrorMessage(_instanceName));
            return false;
        }

        protected override void OnStopCore()
        {
            Log.Info(GetOnStopCoreStartMessage(_instanceName));
            base.OnStopCore();
            Log.Info(GetOnStopCoreFinishMessage(_instanceName));
        }

        protected override void HandleStopError(Exception exception)
        {
            ExceptionHelper.LogException(Log, exception, GetStopErrorMessage(_instanceName));
        }

        /// <summary>
        /// Shutdown writes the same "Stopping" and "Done" messages as a normal stop.
        /// </summary>
        protected override void OnShutdownCore()
        {
            Log.Info(GetOnStopCoreStartMessage(_instanceName));
            base.OnShutdownCore();
            Log.Info(GetOnStopCoreFinishMessage(_instanceName));
        }

        /// <summary>
        /// The lambda reads cancellationTokenSource.Token each time a host is created, not when the
        /// policy is built. Each ServiceHostProxy is tied to whatever source the caller passed in.
        /// </summary>
        private static ICreationPolicy<IServiceHost> CreateHostPolicy(SpaServiceConfiguration configuration, HostConfigurationManager<HostItemKey, SpaServiceConfiguration> hostConfigurationManager, TimeSpan serviceTerminateTimeout, CancellationTokenSource cancellationTokenSource)
        {
            if (cancellationTokenSource == null)
            {
                throw new ArgumentNullException(@"cancellationTokenSource");
            }

            return new CreationPolicyAdapter<IServiceHost>(() => CreateHost(configuration, hostConfigurationManager, serviceTerminateTimeout, cancellationTokenSource.Token));
        }
        private static IServiceHost CreateHost(SpaServiceConfiguration configuration, HostConfigurationManager<HostItemKey, SpaServiceConfiguration> hostConfigurationManager, TimeSpan serviceTerminateTimeout, CancellationToken cancellationToken)
        {
            return new ServiceHostProxy(configuration, hostConfigurationManager, serviceTerminateTimeout, cancellationToken);
        }

        /// <summary>
        /// For the instance "A", this gives "Starting Processing - A... Error".
        /// </summary>
        private static string GetStartErrorMessage(string instanceName)
        {
            string instanceMessage = instanceName;
            return GetOnStartCoreStartMessage(instanceMessage) + @" " + "Error";
        }

        /// <summary>
        /// All the start messages are built from this prefix, so a change here changes the
        /// start-error message and the start-done message as well.
        /// </summary>
        private static string GetOnStartCoreStartMessage(string instanceName)
        {
            return string.Format(CultureInfo.InvariantCulture, @"Starting Processing - {0}...", instanceName);
        }

        private static string GetOnStartCoreFinishMessage(string instanceName)
        {
            string instanceMessage = instanceName;
            return GetOnStartCoreStartMessage(instanceMessage) + @" " + "Done";
        }

        /// <summary>
        /// For the instance "A", this gives "Stopping - A...", and the derived messages append "
        /// Error" or " Done".
        /// </summary>
        private static string GetOnStopCoreStartMessage(string instanceName)
        {
            return string.Format(CultureInfo.InvariantCulture, @"Stopping - {0}...", instanceName);
        }

        private static string GetStopErrorMessage(string instanceName)
        {
            string instanceMessage = instanceName;
            return GetOnStopCoreStartMessage(instanceMessage) + @" " + "Error";
        }

        private static string GetOnStopCoreFinishMessage(string instanceName)
        {
            string instanceMessage = instanceName;
            return GetOnStopCoreStartMessage(instanceMessage) + @" " + "Done";
        }

        /// <summary>
        /// Disposes the designer container, if there is one, only on an explicit dispose, and then
        /// lets the base release its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The service name is fixed and does not depend on the instance name.
        /// </summary>
        private void InitializeComponent()
        {
            this.ServiceName = @"EllavanSPADataService";
        }
    }
}
