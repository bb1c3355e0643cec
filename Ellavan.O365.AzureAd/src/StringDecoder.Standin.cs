// Stand-ins for the obfuscator's hidden-string decoders that this part calls: l.mg(int) (the
// licence lists), Lc.mg(string) (MeissaUpgradeWorkflowManager) and У(int)
// (TeamsGuidCollectionFileStorage). Their classes and encrypted strings are not in the tree. They
// decode nothing: each returns its key as text (the number, or the key string as it stands).
using System.Globalization;

internal static class l
{
    public static string mg(int key)
    {
        return key.ToString(CultureInfo.InvariantCulture);
    }
}

internal static class Lc
{
    public static string mg(string key)
    {
        return key;
    }
}

namespace Ellavan.O365.AzureAd.EventChangeMatching
{
    public partial class TeamsGuidCollectionFileStorage
    {
        private static string У(int key)
        {
            return key.ToString(CultureInfo.InvariantCulture);
        }
    }
}
