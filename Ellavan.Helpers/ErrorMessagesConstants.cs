// Part of Ellavan.Helpers, missing from the tree and written from its caller (136 Program.WriteFailOutput):
// the message a collector's error file carries when the failure is a missing client library rather
// than a fault of the collection.
namespace Ellavan.Helpers
{
    public static class ErrorMessagesConstants
    {
        public const string COLLECTION_WARNING_MESSAGE = "Data collection completed with warnings: a database client library could not be loaded.";
    }
}
