/*
 * Read-only pairing of a document of any type with its taxonomy list and a timestamp.
 */
using System;
using System.Collections.Generic;

namespace Ellavan.Common.DcLib.Ixdevo
{
    public class ClassifiedDocument<T>
    {
        public ClassifiedDocument(T doc, ICollection<Taxonomy> tl, DateTime ts)
        {
            m_content = doc;
            // Copies tl, so later changes by the caller do not show here, and wraps the copy so
            // TaxList cannot be modified; a null tl throws.
            m_taxList = new List<Taxonomy>(tl).AsReadOnly();
            m_timeStamp = ts;
        }

        public T Doc { get { return m_content; } }

        public ICollection<Taxonomy> TaxList { get { return m_taxList; } }

        public DateTime TimeStamp { get { return m_timeStamp; } }

        private readonly T m_content;

        private readonly ICollection<Taxonomy> m_taxList;

        private readonly DateTime m_timeStamp;
    }
}
