// Stands in for Microsoft.Owin.Hosting.WebApp (OWIN self-host). Only WebApp.Start<TStartup>(url), as
// AccessInformationCenter.Service.TaskService calls it: it opens an HttpListener on the URL and keeps it
// open until the returned object is disposed. There is no OWIN pipeline here (the Owin package is not
// served), so TStartup's application is not run: every request is answered 404 Not Found.
using System;
using System.Net;
using System.Threading;

namespace Microsoft.Owin.Hosting
{
    public static class WebApp
    {
        /// <summary>
        /// Throws as HttpListener does when the URL is not a valid http(s) prefix or cannot be bound.
        /// </summary>
        public static IDisposable Start<TStartup>(string url)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(url.EndsWith("/", StringComparison.Ordinal) ? url : url + "/");
            listener.Start();
            var server = new Server(listener);
            var thread = new Thread(server.Serve) { IsBackground = true, Name = "WebApp " + url };
            thread.Start();
            return server;
        }

        private sealed class Server : IDisposable
        {
            private readonly HttpListener listener;

            public Server(HttpListener listener)
            {
                this.listener = listener;
            }

            public void Serve()
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = listener.GetContext();
                    }
                    catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException)
                    {
                        return;
                    }
                    context.Response.StatusCode = 404;
                    context.Response.Close();
                }
            }

            public void Dispose()
            {
                listener.Close();
            }
        }
    }
}
