/*
 * Wraps a single set of omit patterns, kept by reference rather than copied; SpDocumentOmitChecker
 * reads it through Omits.
 */
using System.Collections.Generic;
using Ellavan.O365.Spa.Core.DataClassification.Model;

namespace Ellavan.O365.Spa.Core.DataClassification
{
    public class SpDocumentOmitList
    {
        private readonly HashSet<string> omitList;

        public SpDocumentOmitList(HashSet<string> omitList)
        {
            this.omitList = omitList;
        }

        public HashSet<string>Omits => omitList;
    }
}
