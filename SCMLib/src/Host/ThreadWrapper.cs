// Part of SCMLib, missing from the tree and written from its callers (166 DcsShim, 168 Ellavan.WSA.Host).
using System;
using System.Threading;
using SCMLib.LogManagement;

namespace SCMLib
{
    /// <summary>
    /// A worker that runs ThreadImpl on its own background thread. Stop only asks: ThreadImpl watches
    /// IsStopRequested and returns; Join waits for it, and Abort ends it when it does not.
    /// </summary>
    public abstract class ThreadWrapper
    {
        private Thread thread;
        private volatile bool stopRequested;
        private volatile bool stopped;

        protected bool IsStopRequested => stopRequested;

        public bool IsAlive => thread != null && thread.IsAlive;

        /// <summary>True once ThreadImpl has returned (or failed).</summary>
        public bool IsStopped => stopped;

        public int ThreadId => thread != null ? thread.ManagedThreadId : 0;

        public void Start()
        {
            stopRequested = false;
            stopped = false;
            thread = new Thread(Run) { IsBackground = true, Name = GetType().Name };
            thread.Start();
        }

        public virtual void Stop()
        {
            stopRequested = true;
        }

        public void Join()
        {
            thread?.Join();
        }

        public bool Join(int millisecondsTimeout)
        {
            return thread == null || thread.Join(millisecondsTimeout);
        }

        public void Abort()
        {
            thread?.Abort();
        }

        protected abstract void ThreadImpl();

        /// <summary>Sleeps up to the timeout in short steps; true when a stop was asked for.</summary>
        protected bool WaitForStop(int millisecondsTimeout)
        {
            for (int waited = 0; !stopRequested && waited < millisecondsTimeout; waited += 100)
                Thread.Sleep(100);
            return stopRequested;
        }

        private void Run()
        {
            try
            {
                ThreadImpl();
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                Tracer.TraceFormatInfo("{0} thread failed: {1}", GetType().Name, ex);
            }
            finally
            {
                stopped = true;
            }
        }
    }

    /// <summary>
    /// The process's watcher thread: it runs beside the process's work until stopped and traces
    /// its start and end.
    /// </summary>
    public sealed class Watcher : ThreadWrapper
    {
        protected override void ThreadImpl()
        {
            Tracer.TraceFormatInfo("Watcher thread {0} is running.", ThreadId);
            while (!WaitForStop(1000))
            {
            }
            Tracer.TraceFormatInfo("Watcher thread {0} has stopped.", ThreadId);
        }
    }

    public static class ServerHelper
    {
        [Flags]
        public enum ErrorModes : uint
        {
            SYSTEM_DEFAULT = 0x0,
            SEM_FAILCRITICALERRORS = 0x0001,
            SEM_NOALIGNMENTFAULTEXCEPT = 0x0004,
            SEM_NOGPFAULTERRORBOX = 0x0002,
            SEM_NOOPENFILEERRORBOX = 0x8000
        }

        [System.Runtime.InteropServices.DllImport("kernel32.dll", EntryPoint = "SetErrorMode")]
        private static extern ErrorModes SetErrorModeNative(ErrorModes uMode);

        /// <summary>Sets the process error mode (kernel32 SetErrorMode); where kernel32 is not at hand it traces and goes on.</summary>
        public static void SetErrorMode(ErrorModes mode)
        {
            try
            {
                SetErrorModeNative(mode);
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                Tracer.TraceFormatInfo("SetErrorMode is not available: {0}", ex.Message);
            }
        }
    }

    /// <summary>Paths of the running host, set once from its path provider.</summary>
    public static class Globals
    {
        private static IPathInfoProvider pathInfoProvider;

        public static void SetPathInfoProvider(IPathInfoProvider provider)
        {
            pathInfoProvider = provider;
        }

        public static string ShortTermDir => pathInfoProvider.ShortTermPath;

        /// <summary>The product edition the change-reporter parts run as (139).</summary>
        public static EditionType Edition => EditionType.EllaVanAuditor;

        /// <summary>The licence of the edition (139's console page); showDialog is not used here.</summary>
        public static ProductLicense LicenseHelper(bool showDialog)
        {
            return new ProductLicense(Edition);
        }
    }
}
