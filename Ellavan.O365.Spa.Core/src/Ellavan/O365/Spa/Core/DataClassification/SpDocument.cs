/*
 * Represents a document by its URL, optional ID and timestamp, plus a taxonomy collection attached
 * later through Classify, and serves as its own equality comparer. Equality covers all four
 * values, while hashing covers only timestamp, URL and ID. Documents that differ only in taxonomy
 * therefore share a hash but compare unequal.
 */
using System;
using System.Collections.Generic;
using Ellavan.Common.DcLib;
using Ellavan.O365.Spa.DcLib.Core;
using Ellavan.Spa.Common;

namespace Ellavan.O365.Spa.Core.DataClassification
{
    public class SpDocument : ISpDocumentQuery, IEqualityComparer<SpDocument>
    {
        private readonly DateTime timeStamp;
        private readonly string documentUrl;
        private readonly string documentId;

        /// <summary>
        /// Public and mutable; stays null until Classify is called, and Classify replaces it with
        /// the caller's collection reference.
        /// </summary>
        public ICollection<Taxonomy> TaxonomyList;

        public SpDocument(DateTime timeStamp, string documentUrl, string documentId = null)
        {
            // The URL passes through Throw.IfNullOrEmptyElseReturn before it is stored; the ID is
            // optional and defaults to null.
            this.documentUrl = Throw.IfNullOrEmptyElseReturn(documentUrl, nameof(documentUrl));
            this.documentId = documentId;
            this.timeStamp = timeStamp;
        }

        public void Classify(ICollection<Taxonomy> taxonomyList)
        {
            this.TaxonomyList = taxonomyList;
        }

        public DateTime TimeStamp => timeStamp;

        public string DocumentUrl => documentUrl;

        public string DocumentId => documentId;

        protected bool Equals(SpDocument other)
        {
            // The taxonomy collections are compared with static object.Equals, so two different
            // collection instances match only if their type overrides Equals; the strings are
            // compared with ordinal ==.
            return Equals(TaxonomyList, other.TaxonomyList) && TimeStamp.Equals(other.TimeStamp) && DocumentUrl == other.DocumentUrl && DocumentId == other.DocumentId;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // unchecked lets the multiply by 397 wrap on overflow instead of throwing. A null
                // URL or ID adds 0 to the XOR, so with a null ID the result is ((ts*397)^url)*397.
                var hashCode = TimeStamp.GetHashCode();
                hashCode = (hashCode * 397) ^ (DocumentUrl != null ? DocumentUrl.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (DocumentId != null ? DocumentId.GetHashCode() : 0);
                return hashCode;
            }
        }

        public bool Equals(SpDocument x, SpDocument y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            if (ReferenceEquals(x, null))
            {
                return false;
            }

            if (ReferenceEquals(y, null))
            {
                return false;
            }

            // Instances of different runtime types never compare equal, even when all their values
            // match.
            if (x.GetType() != y.GetType())
            {
                return false;
            }
            return Equals(x.TaxonomyList, y.TaxonomyList) && x.TimeStamp.Equals(y.TimeStamp) && x.DocumentUrl == y.DocumentUrl && x.DocumentId == y.DocumentId;
        }

        public int GetHashCode(SpDocument obj)
        {
            unchecked
            {
                var hashCode = obj.TimeStamp.GetHashCode();
                hashCode = (hashCode * 397) ^ (obj.DocumentUrl != null ? obj.DocumentUrl.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (obj.DocumentId != null ? obj.DocumentId.GetHashCode() : 0);
                return hashCode;
            }
        }
    }
}
