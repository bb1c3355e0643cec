// Stand-in for ADCR's hidden message texts (MessageTexts and HelpTexts, resource classes whose
// accessors the obfuscator renamed; their resources are not in the tree). Nothing is decoded or
// recreated here: each text member returns its own name, and the icon accessor has no icon.
using System.Drawing;

internal static class MessageTexts
{
	internal static string GetProductName() => "GetProductName";
	internal static string GetLicenseNotFoundMessage() => "GetLicenseNotFoundMessage";
	internal static string axb() => "axb";
	internal static string axc() => "axc";
	internal static string axd() => "axd";
	internal static string axe() => "axe";
	internal static string axk() => "axk";
	internal static Icon aqs() => null;
}

internal static class HelpTexts
{
	internal static string bch() => "bch";
}
