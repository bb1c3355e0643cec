// Part of the VMA host (177), missing from the tree and written from its caller (Program.GetLicenseManager).
/// <summary>
/// The host's licence manager stands in the global namespace (Program's "new LicenseManager()" is
/// looked up past System.ComponentModel.LicenseManager): the VMA licence of Ellavan.Vma.Common.
/// </summary>
internal sealed class LicenseManager : Ellavan.Vma.Common.LicenseManager
{
}
