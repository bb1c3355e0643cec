/*
 * Runs a Windows service that loads configuration and logging at start, then runs two threads that
 * share one manual-reset event. One thread wakes every five minutes to send a reminder digest when
 * a notification window is open and to remove expired access. The other hosts an OWIN web app at
 * the configured binding URL until the event is set. Stopping sets the event, waits for both
 * threads, then closes it.
 */
using AccessInformationCenter.Model;
using AccessInformationCenter.Web;
using AccessInformationCenter.Web.Views.RequestModule;
using Microsoft.Owin.Hosting;
using System;
using System.Threading;
using System.ServiceProcess;

namespace AccessInformationCenter.Service
{
	public class TaskService : ServiceBase
    {
		private Thread eventThread;
		private Thread webServerThread;
		private ManualResetEvent cancelEvent;
		private System.ComponentModel.IContainer components;

		public TaskService()
        {
			InitializeComponent();
		}

        protected override void OnStart(string[] args)
        {
            // Done before either thread starts because both threads log and the server thread
            // reads BindingUrl.
            ConfigurationFile.InitializeConfiguration();
            LogWriter.Initialize("aic.log", Product.CompanyName);
            // Created unsignalled; one Set in OnStop releases both threads.
            cancelEvent = new ManualResetEvent(false);
            eventThread = new Thread(ServiceThread);
            eventThread.Start();
            webServerThread = new Thread(ServerThread);
            webServerThread.Start();
        }

        protected override void OnStop()
        {
            LogWriter.Write(LogWriter.LogLevel.Info, "Shutdown requested");
            cancelEvent.Set();
            // Joining both threads before Close keeps the event alive while either may still wait
            // on it.
            eventThread.Join();
            webServerThread.Join();
            cancelEvent.Close();
            LogWriter.Write(LogWriter.LogLevel.Info, "Shutdown complete");
        }

        private void ServiceThread()
        {
            try
            {
                LogWriter.Write(LogWriter.LogLevel.Info, "Service thread is now active");
                // A false return means the 300000 ms timeout passed, so one pass runs; true means
                // the event was set, ending the loop.
                while (cancelEvent.WaitOne(300000) == false)
                {
                    if (Notifications.IsNotificationWindow())
                    {
                        App.ReminderDigest.SendDigest();
                        Notifications.NotificationLastSentTime = DateTime.Now;
                    }
                    App.Request.RemoveExpiredAccess();
                }
                LogWriter.Write(LogWriter.LogLevel.Info, "Service thread is now finished");
            }
            catch (Exception exception)
            {
                LogWriter.Write(LogWriter.LogLevel.Error, "Service thread has an unhandled error");
                LogWriter.Write(exception);
            }
        }

		private void ServerThread()
		{
			try
			{
                LogWriter.Write(LogWriter.LogLevel.Info, "Server listening on {0}", new object[] { ConfigurationFile.BindingUrl });
                // The using block keeps the web app running until the event is set, then disposing
                // it stops the host.
                using (WebApp.Start<Startup>(ConfigurationFile.BindingUrl))
				{
					cancelEvent.WaitOne();
				}
				LogWriter.Write(LogWriter.LogLevel.Info, "Server thread is now finished");
			}
			catch (Exception exception)
			{
				LogWriter.Write(LogWriter.LogLevel.Error, "Server thread has an unhandled error");
				LogWriter.Write(exception);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			ServiceName = "TaskService";
		}
	}
}
