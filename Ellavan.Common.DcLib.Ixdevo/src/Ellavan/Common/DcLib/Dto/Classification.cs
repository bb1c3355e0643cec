namespace Ellavan.Common.DcLib.Dto
{
    using System;

    /// <summary>
    /// Links a classification id to a document and its time stamp. Immutable once built.
    /// </summary>
    public class Classification
    {
        private readonly long id;
        private readonly long documentId;
        private readonly DateTime timeStamp;

        /// <summary>
        /// docId is stored without any check that the document exists.
        /// </summary>
        public Classification(long id, long docId, DateTime ts)
        {
            this.id = id;
            documentId = docId;
            timeStamp = ts;
        }

        public long Id
        {
            get
            {
                Classification h = this;
                long _ = h.id;
                return _;
            }
        }

        public long DocumentId
        {
            get
            {
                Classification h = this;
                long _ = h.documentId;
                return _;
            }
        }

        public DateTime TimeStamp
        {
            get
            {
                Classification h = this;
                DateTime _ = h.timeStamp;
                return _;
            }
        }
    }
}
