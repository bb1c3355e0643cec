// The other part of the partial StartupOptions, missing from the tree: the one-argument form
// Parse uses for a plain config path (the collecting host: no switch set).
internal sealed partial class StartupOptions
{
	private StartupOptions(string configPath)
		: this(configPath, false, false, false)
	{
	}
}
