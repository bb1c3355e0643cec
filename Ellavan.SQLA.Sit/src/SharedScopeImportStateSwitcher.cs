/*
 * Import state switcher that turns off ACL anchors and, after the base constructor has run,
 * assigns its own shared scope names.
 */
using Ellavan.Common.SitLib.Upload.Importer.Farm;
using Ellavan.Common.SitLib.Utils;

internal sealed class SharedScopeImportStateSwitcher : IncrementalImportStateSwitcher
{
	public override bool UseAclAnchors => false;

	public SharedScopeImportStateSwitcher(string logPath, int threads, int utilityPathCacheSize, ITraceLogger logger)
		: base(logPath, threads, utilityPathCacheSize, logger)
	{
		SharedScopeName = FormatStrings.alm(1048368662);
		SharedScopeInterruptedName = FormatStrings.alm(1048369111);
	}
}
