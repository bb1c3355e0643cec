// Added: missing from the tree; written from its callers (the StateInTime files). Ln.Wrap marks a
// literal as not to be translated and hands it back unchanged.
namespace Ellavan.Utils
{
    internal static class Ln
    {
        public static string Wrap(string text)
        {
            return text;
        }
    }
}
