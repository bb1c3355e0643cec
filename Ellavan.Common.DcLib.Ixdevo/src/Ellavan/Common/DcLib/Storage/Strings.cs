namespace Ellavan.Common.DcLib.Storage
{
    // The cleanup's plain resource strings, written from their callers (the generated resource
    // class is not in the tree). CleanupCount and CleanupNamesCount take the item kind as {0} and
    // the number of deleted rows as {1}.
    internal static class Strings
    {
        internal const string CleanupStart = "Cleanup started";
        internal const string CleanupDocuments = "Cleaning up documents";
        internal const string CleanupDocumentNames = "Cleaning up document names";
        internal const string CleanupSourceSets = "Cleaning up source sets";
        internal const string CleanupCount = "{0}: {1} deleted";
        internal const string CleanupNamesCount = "{0}: {1} deleted";
        internal const string Classifications = "Classifications";
        internal const string Documents = "Documents";
        internal const string DocumentNames = "Document names";
        internal const string SourceSets = "Source sets";
        internal const string TsLimitParam = "@tsLimit";
    }
}
