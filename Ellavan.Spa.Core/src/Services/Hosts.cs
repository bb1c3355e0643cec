// Written from their callers (172 ServiceHost, ServiceHostProxy, Program): the service host bases
// of the SharePoint auditor's services, named under Ellavan.Spa.Common.Core.Services, whose library
// (141) lacks them. They stand here, beside WindowsService that opens them, since 141 is not one of
// this work's parts. Only the members their callers use.
using System;
using Ellavan.Spa.Common.Core;

namespace Ellavan.Spa.Common.Core.Services
{
    /// <summary>A host whose subclasses add their own open and close steps around the base ones.</summary>
    public abstract class Host : IServiceHost
    {
        public void Open()
        {
            OpenCore();
        }

        public void Close(TimeSpan timeout)
        {
            CloseCore(timeout);
        }

        protected virtual void OpenCore()
        {
        }

        protected virtual void CloseCore(TimeSpan timeout)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    /// <summary>
    /// A host that creates the real host (GetHostCore) when it is opened and hands open and close
    /// failures to its subclass: a handler that returns true has handled the failure, false lets it
    /// reach the caller.
    /// </summary>
    public abstract class HostProxy : IServiceHost
    {
        private IServiceHost _host;

        protected abstract IServiceHost GetHostCore();

        public void Open()
        {
            try
            {
                _host = GetHostCore();
                _host.Open();
            }
            catch (Exception ex)
            {
                if (!HandleOpenError(ex))
                    throw;
            }
        }

        public void Close(TimeSpan timeout)
        {
            try
            {
                _host?.Close(timeout);
            }
            catch (TimeoutException ex)
            {
                if (!HandleTimeoutReachedCloseError(timeout, ex))
                    throw;
            }
            catch (Exception ex)
            {
                if (!HandleCloseError(ex))
                    throw;
            }
        }

        protected virtual bool HandleOpenError(Exception e)
        {
            return false;
        }

        protected virtual bool HandleCloseError(Exception e)
        {
            return false;
        }

        protected virtual bool HandleTimeoutReachedCloseError(TimeSpan timeout, Exception e)
        {
            return false;
        }

        public void Dispose()
        {
            _host?.Dispose();
            _host = null;
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}

namespace Ellavan.Spa.Common.Core.Services.Wrappers
{
    /// <summary>
    /// The console a console-mode run writes to. A program started from a terminal already has one,
    /// so Open keeps it; there is nothing to release.
    /// </summary>
    public sealed class ConsoleWindow : IDisposable
    {
        public void Open()
        {
        }

        public void Dispose()
        {
        }
    }
}
