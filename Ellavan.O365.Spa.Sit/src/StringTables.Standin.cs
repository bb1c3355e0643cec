// Stand-ins for this assembly's hidden string tables, which are missing from the tree. They decode
// nothing: o.kl returns the key's number as text, OptimizedStringRepository and
// WorkingUnitResourceHelper return the key they are asked for.
internal static class o
{
    internal static string kl(int key)
    {
        return key.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }
}

namespace Ellavan.O365.Spa.Sit
{
    internal sealed class OptimizedStringRepository
    {
        public static readonly OptimizedStringRepository Instance = new OptimizedStringRepository();

        public string this[string key] => key;
    }

    internal static class WorkingUnitResourceHelper
    {
        public static string GetString(string key) => key;
    }
}
