/*
 * Decides whether a URL is omitted by intersecting the omit patterns of all given lists, then
 * wildcard-matching the URL against that intersection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Spa.Common;

namespace Ellavan.O365.Spa.Core.DataClassification
{
    public class SpDocumentOmitChecker : ISpDocumentOmitChecker<SpDocumentOmitList>
    {
	    private readonly ILockPolicy mon;

	    private HashSet<string> GetAllOmits(ICollection<SpDocumentOmitList> x)
        {
            var allOmits = new HashSet<string>();

            // Enumerating under the shared lock matters when the collection is a live view of the
            // holder's dictionary, which is what SpDocumentOmit passes.
            using (new AutoLock(mon))
            {
                foreach (var omitListInfo in x)
                {
                    // A pattern is kept only if every list contains it: lists {a, b} and {b, c}
                    // give {b}. An empty collection yields an empty set, so nothing is omitted.
                    var result = omitListInfo.Omits.Where(omit => x.All(o => o.Omits.Contains(omit)));

                    allOmits.AddRange(result);
                }
            }

			return allOmits;
        }

	    public SpDocumentOmitChecker (ILockPolicy lockPolicy)
	    {
		    mon = lockPolicy;
	    }

		public bool IsOmitted(string documentUrl, ICollection<SpDocumentOmitList> omitLists)
		{
			return GetAllOmits(omitLists).Any(x => x.IsMatchWildcard(documentUrl));
		}
	}
}
