using System;
using Ellavan.Common.Services;

/// <summary>
/// Missing from the tree; written from Program.Main: TryParse parses, GetContainerId is the
/// container (monitoring plan) id, GetWorkloadId the workload id that picks the workflow, GetArgs
/// the arguments as given (traced). The command line follows the sibling O365
/// programs' parsers (029's Arguments, 102's AzureAdReporterArgumentsParser): the container id
/// first, then the workload id, both GUIDs, nothing more.
/// </summary>
internal sealed class CommandLine
{
	private readonly Guid containerId;

	private readonly Guid workloadId;

	private readonly string[] args;

	private CommandLine(Guid containerId, Guid workloadId, string[] args)
	{
		this.containerId = containerId;
		this.workloadId = workloadId;
		this.args = args;
	}

	public Guid GetContainerId()
	{
		return containerId;
	}

	public Guid GetWorkloadId()
	{
		return workloadId;
	}

	public string[] GetArgs()
	{
		return args;
	}

	/// <summary>
	/// &lt;container id&gt; &lt;workload id&gt;; false when the count is not two or either is not a GUID.
	/// </summary>
	public static bool TryParse(string[] args, out CommandLine commandLine)
	{
		commandLine = null;
		if (args == null || args.Length != 2)
		{
			return false;
		}
		if (!GuidServices.TryParse(args[0], out var container) || !GuidServices.TryParse(args[1], out var workload))
		{
			return false;
		}
		commandLine = new CommandLine(container, workload, args);
		return true;
	}
}
