/*
 * Immutable holder for three string sets and a boolean flag, all passed in at construction. The
 * constructor keeps the caller's set references rather than copying them, so later changes the
 * caller makes to those sets show through the getters.
 */
using System.Collections.Generic;
using Ellavan.O365.Spa.Core.DataClassification.Model;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Configurations;

namespace Ellavan.O365.Spa.Core.DataClassification
{
    public class SitSpDocumentOmitList
    {
        private readonly HashSet<string> omits;
        private readonly HashSet<string> scOmits;
        private readonly HashSet<string> include;
        private readonly bool allFarms;

        public SitSpDocumentOmitList(HashSet<string> omits, HashSet<string> scOmits, HashSet<string> include, bool allFarms)
        {
            this.omits = omits;
            this.scOmits = scOmits;
            this.include = include;
            this.allFarms = allFarms;
        }

        public HashSet<string> Omits => omits;

        public HashSet<string> ScOmits => scOmits;

        public HashSet<string> Include => include;

        public bool AllFarms => allFarms;
    }
}
