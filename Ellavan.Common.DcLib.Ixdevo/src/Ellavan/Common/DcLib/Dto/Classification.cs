/*
 * Records that a document was classified at a given time, under its own id. All three values are
 * fixed in the constructor and only read back afterward.
 */
namespace Ellavan.Common.DcLib.Dto
{
    using System;

    public class Classification
    {
        private readonly long id;
        private readonly long documentId;
        private readonly DateTime timeStamp;

        /// <summary>
        /// No checks are made: any ids, including zero or negative ones, and any DateTime kind are
        /// stored as given.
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
                return h.id;
            }
        }

        public long DocumentId
        {
            get
            {
                Classification h = this;
                return h.documentId;
            }
        }

        public DateTime TimeStamp
        {
            get
            {
                Classification h = this;
                return h.timeStamp;
            }
        }
    }
}
