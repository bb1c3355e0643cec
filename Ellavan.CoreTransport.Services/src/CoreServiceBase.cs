/*
 * Base for a hosted service. The constructor builds a dispatcher whose session lifetime may come
 * from a config file. Start registers the instance with CServiceManager under its name, and
 * ProcessRequest hands each request node to the dispatcher. Wait blocks the caller until Stop or
 * Dispose signals the event, and a failed Start signals it too, so Wait then returns at once.
 */
using Ellavan.AuditCore;
using Ellavan.AuditCore.Services;
using Ellavan.Common.Messaging;
using System;
using System.Diagnostics;
using System.Threading;

namespace Ellavan.CoreTransport.Services
{
    public abstract class CoreServiceBase : IRequestProcessor, IDisposable
    {
        private readonly string _serviceName;
        private readonly TransportMessageDispatcher _dispatcher;
        private IDisposable _serviceDisposable;
        /// <summary>
        /// Starts unsignaled. Set in Stop releases every Wait, and Reset in Start makes the
        /// instance waitable again.
        /// </summary>
        ManualResetEvent _evt = new ManualResetEvent(false);

        protected CoreServiceBase(string serviceName, CommandHandlerCreator creator, string serviceConfigPath = null)
        {
            _serviceName = serviceName;

            DispatchOptions dispatchOptions = new DispatchOptions();
            // File.Exists returns false for null, so without a path the dispatcher keeps default
            // options. Only the expiration time is copied from the file.
            if (System.IO.File.Exists(serviceConfigPath))
            {
                var config = CommonServiceConfigurationProvider.Load(serviceConfigPath);
                dispatchOptions.SessionExpirationTime = config.SessionExpirationTime;
            }

            _dispatcher = new TransportMessageDispatcher(creator, dispatchOptions);
        }

        public void Dispose()
        {
            _serviceDisposable?.Dispose();
            _serviceDisposable = null;

            Stop();
        }

        public void Start()
        {
            try
            {
                _evt.Reset();
                _serviceDisposable = CServiceManager.RegisterACService(this, _serviceName);
                Trace.TraceInformation(@"[CORE] Starting " + _serviceName + @" services...");
            }
            catch (Exception e)
            {
                Trace.TraceError(@"Failed to start " + _serviceName + @" process core services. " + e.ToString());
                Stop();
            }
        }

        public IACNode ProcessRequest(IACNode requestNode)
        {
            try
            {
                return _dispatcher.DispatchRequest(requestNode);
            }
            catch (Exception e)
            {
                Trace.TraceError(e.ToString());
                // Rethrows with the original stack after logging, so the caller still sees the
                // failure.
                throw;
            }
        }

        public void Wait()
        {
            _evt.WaitOne();
        }

        public void Stop()
        {
            _evt.Set();
        }
    }
}
