using System.ServiceProcess;
using System.Threading;

/// <summary>
/// Start of the report worker (its Main is not in the tree): with "/runservice" first
/// (ServiceHost.IsRunServiceMode) ServiceBase.Run hosts it as a service (under mono-service here);
/// otherwise ServiceHost.Run runs the worker in the foreground until the process is ended.
/// </summary>
internal static class Program
{
	private static void Main(string[] args)
	{
		var host = new ServiceHost();
		if (host.IsRunServiceMode(args))
			ServiceBase.Run(new ReportWindowsService(host));
		else
			host.Run(args);
	}

	/// <summary>ServiceHost.Run never returns, so the service runs it on its own thread.</summary>
	private sealed class ReportWindowsService : ServiceBase
	{
		private readonly ServiceHost host;

		public ReportWindowsService(ServiceHost host)
		{
			this.host = host;
		}

		protected override void OnStart(string[] args)
		{
			new Thread(() => host.Run(args)) { IsBackground = true }.Start();
		}

		/// <summary>The service's code has no stop of its own (its threads run for the life of the
		/// process), so stopping the service ends the process. Environment.Exit hangs under Mono once
		/// the broker dispatcher's pool threads wait, hence Kill.</summary>
		protected override void OnStop()
		{
			System.Diagnostics.Process.GetCurrentProcess().Kill();
		}
	}
}
