using System.Linq;

using Ellavan.SQLA.Sit.Manager;

sealed class CommandLineArgs
{
	private readonly string[] args;

	public CommandLineArgs(string[] args)
	{
		this.args = args;
	}

	public bool HasDebugFlag()
	{
		if (args == null)
			return false;

		return args.Contains("-debug");
	}

	public bool IsCommandLineMode()
	{
		if (args == null)
			return false;

		return args.Contains(Forcer.CommandLineMark);
	}
}
