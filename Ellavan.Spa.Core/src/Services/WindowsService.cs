// Written from its callers (171 SpaWindowsService, 172 HostWindowsService): the base class of the
// on-premises SharePoint auditor's Windows services, missing from the tree. It creates the service
// host through the creation policy it is handed when the service starts, opens it, and closes it
// (after cancelling the token source) when the service stops or the machine shuts down. Only the
// members its subclasses use.
using System;
using System.ServiceProcess;
using Ellavan.Common.Sit.Cancellation;
using Ellavan.Common.Sit.CreationPolicy;
using Ellavan.Spa.Common.Core;

namespace Ellavan.Spa.Core.Services
{
    public class WindowsService : ServiceBase
    {
        /// <summary>How long a stop waits for the host to close.</summary>
        private static readonly TimeSpan CloseTimeout = TimeSpan.FromSeconds(30);

        private readonly ICreationPolicy<IServiceHost> _hostPolicy;
        private readonly CancellationTokenSource _cancellationTokenSource;
        private IServiceHost _host;

        public WindowsService(ICreationPolicy<IServiceHost> hostPolicy, CancellationTokenSource cancellationTokenSource)
        {
            _hostPolicy = hostPolicy ?? throw new ArgumentNullException(nameof(hostPolicy));
            _cancellationTokenSource = cancellationTokenSource ?? throw new ArgumentNullException(nameof(cancellationTokenSource));
        }

        protected sealed override void OnStart(string[] args)
        {
            try
            {
                OnStartCore(args);
            }
            catch (Exception ex)
            {
                // A subclass that does not handle the failure lets it reach the service manager,
                // which then applies the service's restart settings.
                if (!HandleStartError(args, ex))
                    throw;
            }
        }

        protected sealed override void OnStop()
        {
            try
            {
                OnStopCore();
            }
            catch (Exception ex)
            {
                HandleStopError(ex);
            }
        }

        protected sealed override void OnShutdown()
        {
            try
            {
                OnShutdownCore();
            }
            catch (Exception ex)
            {
                HandleStopError(ex);
            }
        }

        /// <summary>Creates the host and opens it.</summary>
        protected virtual void OnStartCore(string[] args)
        {
            var host = _hostPolicy.Create();
            _host = host;
            host.Open();
        }

        /// <summary>Cancels running work, then closes and releases the host.</summary>
        protected virtual void OnStopCore()
        {
            CloseHost();
        }

        protected virtual void OnShutdownCore()
        {
            CloseHost();
        }

        /// <summary>True when the failure is handled and must not reach the service manager.</summary>
        protected virtual bool HandleStartError(string[] args, Exception exception)
        {
            return false;
        }

        protected virtual void HandleStopError(Exception exception)
        {
        }

        private void CloseHost()
        {
            var host = _host;
            _host = null;
            _cancellationTokenSource.Cancel();
            if (host == null)
                return;
            using (host)
            {
                host.Close(CloseTimeout);
            }
        }
    }
}
