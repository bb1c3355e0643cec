// Written from its caller (SitSnapshotIxdevoService): the messages it throws, named by their
// resource names (the resource file is not in the tree; plainest form).
namespace Ellavan.Spa.DcLib.Utils
{
    internal static class Strings
    {
        public static string TheDocumentSourceIdMustBeEqualNullForThisCsvDCPlugin => "The document source id must be equal to null for this CSV DC plugin.";

        public static string InvalidToken => "Invalid token.";

        public static string TokenDoesNotMatchAnyOpenedStream => "The token does not match any opened stream.";
    }
}
