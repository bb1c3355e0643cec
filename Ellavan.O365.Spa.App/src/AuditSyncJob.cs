// Written from its caller (ConfigurationSyncHost.RunDelayedTask: SetInterval once with the status
// timeout, then RunIteration in a loop until the host's token is cancelled, an Hrx only ending one
// iteration); missing from the tree. Each iteration waits the interval, then checks that the
// managed object's node can still be read from the configuration server.
using System;
using Ellavan.AuditCore;

internal sealed class AuditSyncJob
{
	private readonly string _managedObjectName;
	private readonly IConfigServer _configServer;
	private readonly CancellationToken _cancellationToken;
	private TimeSpan _interval = System.Threading.Timeout.InfiniteTimeSpan;

	public AuditSyncJob(string managedObjectName, IConfigServer configServer, CancellationToken cancellationToken)
	{
		_managedObjectName = managedObjectName;
		_configServer = configServer;
		_cancellationToken = cancellationToken;
	}

	/// <summary>Sets the time one iteration waits before its check.</summary>
	public void SetInterval(TimeSpan interval)
	{
		_interval = interval;
	}

	/// <summary>One iteration; returns at once when the token is cancelled.</summary>
	public void RunIteration()
	{
		if (_cancellationToken.WaitHandle.WaitOne(_interval))
			return;

		try
		{
			_configServer.RetrieveByPathIfExists(_managedObjectName);
		}
		catch (ConfigServerException)
		{
			throw new Hrx(unchecked((int)0x80004005));
		}
	}
}
