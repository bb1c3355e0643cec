using System.ServiceProcess;
using System.Threading;

/// <summary>
/// Start of the classification service (its Main is not in the tree): by default ServiceBase.Run
/// hosts it as a service (under mono-service here); with "--console" first ClassificationService
/// runs in the foreground until the process is ended.
/// </summary>
internal static class Program
{
	private static void Main(string[] args)
	{
		if (args.Length > 0 && args[0] == "--console")
			new ClassificationService().RunService(args);
		else
			ServiceBase.Run(new ClassificationWindowsService());
	}

	/// <summary>RunService never returns, so the service runs it on its own thread.</summary>
	private sealed class ClassificationWindowsService : ServiceBase
	{
		protected override void OnStart(string[] args)
		{
			new Thread(() => new ClassificationService().RunService(args)) { IsBackground = true }.Start();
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
