// Stand-in for the obfuscator's string decoder of Ellavan.ADA.SitServiceWorkflow (the StringDecoder class
// in src/__o_wfdnsdirbfq.cs, kept out of the compile): its encrypted resource and its ProtectionFlags
// type are not in the tree, and nothing is decoded here. GetString returns the key's number as text.
using System.Globalization;

internal static partial class StringDecoder
{
	internal static string GetString(int id)
	{
		return id.ToString(CultureInfo.InvariantCulture);
	}
}
