using System;
using System.ServiceProcess;

/// <summary>
/// Start of the WSA host (its Main is not in the tree): by default it runs ServiceHost as a service
/// (under mono-service here); with "--console" first it runs the same worker in the foreground
/// (ServiceWorker.DelayedStartAndJoin) until the process is ended. The other arguments are the
/// host's start parameters either way.
/// </summary>
internal static class Program
{
	private static void Main(string[] args)
	{
		if (args.Length > 0 && args[0] == "--console")
			new ServiceWorker(new ServiceHost(), args).DelayedStartAndJoin();
		else
			ServiceBase.Run(new ServiceHost());
	}
}
