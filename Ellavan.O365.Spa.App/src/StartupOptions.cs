/*
 * Turns the remaining command-line arguments into immutable startup flags: a config path plus
 * collect-only, interactive and wait-for-completion switches, set only through the private
 * constructor. Parse chooses the flags from the argument count and a case-insensitive match of the
 * second argument against three TeamsHelper commands.
 */
using System;

using Ellavan.O365.Spa.Core.Teams;
using Ellavan.Spa.Common.Core.Properties;

internal sealed partial class StartupOptions
{
	private string configPath;
	private bool collectOnly;
	private bool interactive;
	private bool waitForCompletion;

	private StartupOptions(string configPath, bool collectOnly, bool interactive, bool waitForCompletion)
	{
		SetConfigPath(configPath);
		SetCollectOnly(collectOnly);
		SetInteractive(interactive);
		SetWaitForCompletion(waitForCompletion);
	}

	public string GetConfigPath()
	{
		return this.configPath;
	}

	private void SetConfigPath(string configPath)
	{
		this.configPath = configPath;
	}

	public bool IsCollectOnly()
	{
		return this.collectOnly;
	}

	private void SetCollectOnly(bool collectOnly)
	{
		this.collectOnly = collectOnly;
	}

	public bool IsInteractive()
	{
		return this.interactive;
	}

	private void SetInteractive(bool interactive)
	{
		this.interactive = interactive;
	}

	public bool ShouldWaitForCompletion()
	{
		return this.waitForCompletion;
	}

	private void SetWaitForCompletion(bool waitForCompletion)
	{
		this.waitForCompletion = waitForCompletion;
	}

	public static StartupOptions Parse(string[] args)
	{
		switch (args.Length)
		{
			case 0:
				throw new ArgumentException(Resources.InvalidStartupParameters, "args");
			default:
				if (args.Length == 1)
				{
					return new StartupOptions(args[0]);
				}
				// Two arguments: Command gives collect-only, CommandWithHandle gives collect-only
				// with waiting, ConfigToolModeParameter gives interactive; e.g. ['cfg', Command]
				// yields collect-only with configPath 'cfg'.
				if (args.Length == 2 && args[1].Equals(TeamsHelper.Command, StringComparison.OrdinalIgnoreCase))
				{
					return new StartupOptions(args[0], true, false, false);
				}
				if (args.Length == 2 && args[1].Equals(TeamsHelper.CommandWithHandle, StringComparison.OrdinalIgnoreCase))
				{
					return new StartupOptions(args[0], true, false, true);
				}
				if (args.Length == 2 && args[1].Equals(TeamsHelper.ConfigToolModeParameter, StringComparison.OrdinalIgnoreCase))
				{
					return new StartupOptions(args[0], false, true, false);
				}
				// Any other second argument, or three or more arguments, is rejected with the same
				// error as an empty list.
				throw new ArgumentException(Resources.InvalidStartupParameters, "args");
		}
	}
}
