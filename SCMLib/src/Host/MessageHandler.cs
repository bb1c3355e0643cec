// Part of SCMLib, missing from the tree and written from its caller (168 AuditHostService).
using System;
using System.Globalization;
using System.Net;
using System.Threading;
using SCMLib.LogManagement;
using SCMLib.ServerAnalysis;

namespace SCMLib.Agent.Http.Impl
{
    /// <summary>
    /// The host's HTTP listener for its agents, on the loopback address and the given port. Each
    /// request marks its agent (the caller's address) as heard from in the agents' states and is
    /// answered with 200; up to threadCount requests are served at once.
    /// </summary>
    public sealed class MessageHandler : ThreadWrapper, IDisposable
    {
        private readonly int port;
        private readonly RemoteAgentStates agentStates;
        private readonly bool loopbackOnly;
        private readonly SemaphoreSlim workers;
        private HttpListener listener;

        public MessageHandler(int port, int threadCount, RemoteAgentStates agentStates, bool loopbackOnly)
        {
            this.port = port;
            this.agentStates = agentStates;
            this.loopbackOnly = loopbackOnly;
            workers = new SemaphoreSlim(Math.Max(1, threadCount));
        }

        public string Prefix => string.Format(CultureInfo.InvariantCulture, "http://{0}:{1}/", loopbackOnly ? "127.0.0.1" : "+", port);

        public override void Stop()
        {
            base.Stop();
            try
            {
                listener?.Stop();
            }
            catch (ObjectDisposedException)
            {
            }
        }

        protected override void ThreadImpl()
        {
            listener = new HttpListener();
            listener.Prefixes.Add(Prefix);
            listener.Start();
            Tracer.TraceFormatInfo("Message handler listens on {0}.", Prefix);
            while (!IsStopRequested)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception ex) when (ex is HttpListenerException || ex is ObjectDisposedException || ex is InvalidOperationException)
                {
                    break;
                }
                workers.Wait();
                ThreadPool.QueueUserWorkItem(_ => Serve(context));
            }
            Tracer.TraceFormatInfo("Message handler stopped listening on {0}.", Prefix);
        }

        private void Serve(HttpListenerContext context)
        {
            try
            {
                agentStates.Touch(context.Request.RemoteEndPoint.Address.ToString());
                context.Response.StatusCode = 200;
                context.Response.Close();
            }
            catch (Exception ex)
            {
                Tracer.TraceFormatInfo("Message handler failed to answer: {0}", ex.Message);
            }
            finally
            {
                workers.Release();
            }
        }

        public void Dispose()
        {
            ((IDisposable)listener)?.Dispose();
            workers.Dispose();
        }
    }
}
