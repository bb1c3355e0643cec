/*
 * Identifies a document by its id, the id of its source set, a name id and a unique string id. All
 * four values are set once in the constructor and exposed read-only.
 */
namespace Ellavan.Common.DcLib.Dto
{
    public class Document
    {
        private readonly long id;
        private readonly long sourceSetId;
        private readonly long nameId;
        private readonly string uniqueId;

        /// <summary>
        /// The uid may be null or empty; it is stored as given, with no validation.
        /// </summary>
        public Document(long id, long ssId, long nameId, string uid)
        {
            this.id = id;
            sourceSetId = ssId;
            this.nameId = nameId;
            uniqueId = uid;
        }

        public long Id
        {
            get
            {
                Document h = this;
                return h.id;
            }
        }

        public long SourceSetId
        {
            get
            {
                Document h = this;
                return h.sourceSetId;
            }
        }

        public long NameId
        {
            get
            {
                Document h = this;
                return h.nameId;
            }
        }

        public string UniqueId
        {
            get
            {
                Document h = this;
                return h.uniqueId;
            }
        }
    }
}
