/*
 * Moves incremental property changes of Modified elements into the Added element with the same
 * object GUID, editing the given list in place. Added elements are gathered first, then the list
 * is walked backwards so that removals do not shift indexes still to be visited. A Modified
 * element whose details have all moved is removed; one keeping any detail stays.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Ellavan.ADA.AuditDataModel;
using Ellavan.Common.Services;

namespace Ellavan.ADA.Common.DirectorySynchronization
{
    public class DirSyncIncrementalMerger
    {
        public void Merge(IList<ADChangeElem> changes)
        {
            var userAdds = new Dictionary<string, ADChangeElem>();
            //gather all adds sequentially and cancel incrementals of different type 
            foreach (var change in changes)
            {
                if (change.ctChangeType == ChangeType.Added)
                {
                    // A second Added element for a GUID is logged and skipped, so the first in
                    // list order receives every moved detail.
                    if (userAdds.ContainsKey(change.strObjectGuid))
                    {
                        Trace.TraceError("Not found object should not add user twice - {0}", change.strObjectGuid);
                        continue;
                    }
                    userAdds.Add(change.strObjectGuid, change);
                }
            }

            // The loop stops before index 0, so the first element of the list is neither merged
            // nor removed.
            for (int i = changes.Count - 1; i >= 1; i--)
            {
                var change = changes[i];
                ADChangeElem prev;

                // Only Modified changes are matched; the Added element may sit earlier or later in
                // the list.
                if (change.ctChangeType == ChangeType.Modified && userAdds.TryGetValue(change.strObjectGuid, out prev))
                {
                    if (IncrementalsOfDifferentType(change, prev))
                    {
                        changes.RemoveAt(i);
                    }
                }
            }
        }

        private bool IncrementalsOfDifferentType(ADChangeElem xincremental, ADChangeElem prev)
        {
            
            Ellavan.Common.Services.TraceHelper.TraceVerbose("Sequential incremental modify. Guid - {0}", xincremental.strObjectGuid);

            // Walking backwards keeps lower indexes valid after RemoveAt(j), and moved details are
            // appended to prev in reverse order. Example: details [A incremental,
            // DistinguishedName incremental, B not incremental] move only A, leaving two details
            // and keeping the element.
            for (int j = xincremental.arrDetails.Count - 1; j >= 0; j--)
            {
                ADChangeDetails xprop = xincremental.arrDetails[j] as ADChangeDetails;
                if (xprop.IncrementalValue)
                {
                    if (!Ellavan.Common.Services.StringExtensions.EqualsOrdinalIgnoreCase(xprop.strPropName_Full,"DistinguishedName"))
                    {
                        prev.arrDetails.Add(xprop);
                        xincremental.arrDetails.RemoveAt(j);
                    }
                }
            }

            // True only when every detail was incremental and none was DistinguishedName.
            return xincremental.arrDetails.Count == 0;
        }
    }
}
