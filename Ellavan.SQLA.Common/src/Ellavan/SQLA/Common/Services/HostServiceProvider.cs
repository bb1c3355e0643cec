/*
 * Guards access to the data-classification client behind an optional wait for a Windows service to
 * reach Running. CheckHostService starts a single background thread that polls the service for up
 * to ten minutes and records the outcome in _hostServiceIsActive. GetDataClassificationClient
 * lazily creates one shared client. When checking is enabled and a check has been started, it
 * first blocks until that outcome is known and throws if the service never ran. The cancellation
 * token ends both the polling and the wait, and Dispose releases the client if one was created.
 */
using System;
using System.Threading;
using System.Diagnostics;
using System.ServiceProcess;
using Ellavan.SQLA.Common.Services;
using Ellavan.SQLA.Common.ErrorReporting;
using Ellavan.SQLA.Common.Services.Interfaces;
using Ellavan.SQLA.Common.Services.Common;
using Ellavan.SQLA.Common.Services.DataClassification;

namespace Ellavan.SQLA.Common.Services
{
    public class HostServiceProvider : IHostServiceProvider, IDisposable
    {
        private readonly Object _lockObj = new object();
        private readonly Object _lockDcClientObj = new object();

        /// <summary>
        /// Becomes true when a check is started and is never reset, so at most one wait thread is
        /// started per instance.
        /// </summary>
        private volatile bool _needCheckHost;
        /// <summary>
        /// Null while the wait thread runs, then true or false; set to false if the wait thread
        /// throws.
        /// </summary>
        private bool? _hostServiceIsActive;

        private DataClassificationClient _dataClassificationClient;
        /// <summary>
        /// Constructor switch: when false, CheckHostService does nothing and GetClient creates the
        /// client without waiting.
        /// </summary>
        private readonly bool _needCheckHost0;
        private readonly EventWriter _eventWriter;
        private readonly CancellationToken _cancellationToken;

        public HostServiceProvider(bool needCheckHost, EventWriter eventWriter, CancellationToken cancellationToken)
        {
            _needCheckHost0 = needCheckHost;
            _eventWriter = eventWriter;
            _cancellationToken = cancellationToken;
        }

        public void Dispose()
        {
            _dataClassificationClient?.Dispose();
        }

        public void CheckHostService()
        {
            if (!_needCheckHost0)
                return;

            // The unlocked read skips the lock once a check has started; the second test inside
            // the lock stops two callers that both passed this one from starting two threads.
            if (_needCheckHost)
                return;

            lock (_lockObj)
            {
                if (_needCheckHost)
                    return;
                _needCheckHost = true;
            }

            var thread = new Thread(WaitForHostService);
            thread.Start();
        }

        public IDataClassification GetDataClassificationClient()
        {
            // Double-checked lazy creation means concurrent first calls create only one client. If
            // GetClient throws, the field stays null, so a later call tries again.
            if (_dataClassificationClient == null)
            {
                lock (_lockDcClientObj)
                {
                    if (_dataClassificationClient == null)
                        _dataClassificationClient = GetClient();
                }
            }

            return _dataClassificationClient;
        }

        private void WaitForHostService()
        {
            try
            {
                var cntr = new ServiceController("Ellavan SQLA");
                // Status is checked before each 10-second sleep while time stays below 600 000 ms,
                // so a service that never starts gets 60 sleeps before the final check.
                // Cancellation ends the loop early, and the status read afterwards still counts a
                // service that is running at that moment as active.
                var dueTime = 600 * 1000; //10 minutes
                var interval = 10 * 1000; //10 second
                for (var time = 0; !_cancellationToken.IsCancellationRequested && time < dueTime; time += interval)
                {
                    if (cntr.Status == ServiceControllerStatus.Running)
                        break;

                    Thread.Sleep(interval);
                    // ServiceController caches Status until Refresh is called, so without this the
                    // loop would keep seeing the first value.
                    cntr.Refresh();
                }

                if (cntr.Status == ServiceControllerStatus.Running)
                {
                    _hostServiceIsActive = true;
                }
                else
                {
                    _hostServiceIsActive = false;
                    _eventWriter.WriteErrorEvent("ellavan SQLA Host service is unavailable.", null);
                }
            }
            catch (Exception ex)
            {
                _hostServiceIsActive = false;
                _eventWriter.WriteErrorEvent("ellavan SQLA Host service is unavailable.", ex);
            }
        }
        

        /// <summary>
        /// Waits only when checking is enabled and CheckHostService has started a check; otherwise
        /// the client is created at once. Cancellation is rethrown untraced, while any other
        /// failure, including an inactive host, is traced and then rethrown.
        /// </summary>
        private DataClassificationClient GetClient()
        {
            try
            {
                if (_needCheckHost0 && _needCheckHost)
                {
                    // Spins until the wait thread sets a result or cancellation is requested.
                    while (!_hostServiceIsActive.HasValue)
                    {
                        var token1 = _cancellationToken;
                        token1.ThrowIfCancellationRequested();
                        Thread.Sleep(100);
                    }

                    if (!_hostServiceIsActive.GetValueOrDefault())
                    {
                        throw new InvalidOperationException("Unable to connect to the DataClassification Web Service.");
                    }
                }

                return ServiceConfigurationFactory.GetDataClassificationClient();
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Trace.TraceError(string.Format("Unable to connect to the DataClassification Web Service: {0}", ex));
                throw;
            }
        }
    }
}
