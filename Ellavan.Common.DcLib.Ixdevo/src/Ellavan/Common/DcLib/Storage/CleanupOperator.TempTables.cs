namespace Ellavan.Common.DcLib.Storage
{
    public partial class CleanupOperator
    {
        /// <summary>
        /// Ids of the documents no classification refers to any more, for DocumentCleaner. The
        /// select is one of the store's hidden statements (DocumentNameQueries).
        /// </summary>
        private sealed class DocumentTempTable : TextTempTable
        {
            public DocumentTempTable(CleanupOperator o) : base(o, DocumentNameQueries.UnusedDocuments)
            {
            }
        }

        /// <summary>
        /// Ids of the document names no document refers to any more, for DocumentNameCleaner.
        /// </summary>
        private sealed class DocumentNameTempTable : TextTempTable
        {
            public DocumentNameTempTable(CleanupOperator o) : base(o, DocumentNameQueries.UnusedNames)
            {
            }
        }
    }
}
