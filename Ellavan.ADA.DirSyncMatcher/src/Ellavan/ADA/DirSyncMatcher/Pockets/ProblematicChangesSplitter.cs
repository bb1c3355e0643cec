/*
 * Picks problematic AD changes out of a list by delegating to ChangesPocketManager with an account
 * comparer built for the configured domain. It applies a fixed attribute filter and forwards the
 * caller's removeChanges flag. Start and finish are written to the trace log.
 */
namespace Ellavan.ADA.DirSyncMatcher.Pockets
{
    #region Using

    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using Ellavan.ADA.Common;

    #endregion

    public class ProblematicChangesSplitter
    {
        private readonly string domainName;

        public ProblematicChangesSplitter(string domainName)
        {
            this.domainName = domainName;
        }

        public IEnumerable<ADChangeElem> GetProblematicChanges(IList<ADChangeElem> changes, bool removeChanges)
        {
            Trace.TraceInformation("Start filtering of problematic changes {0}, input changes {1}", removeChanges, changes.Count);
            var manager = new ChangesPocketManager(AccountComparerBuilder.CreateComparer(domainName));
            // The filter sets Deleted to NWBool.False and leaves Repeated as NWBool.NotDefined;
            // the second argument is passed as null and removeChanges is passed through unchanged.
            var result = manager.GetProblematicChanges(changes, null, new ActiveDirectoryAttributeFilter { Repeated = NWBool.NotDefined, Deleted = NWBool.False}, removeChanges);
            Trace.TraceInformation("Finish filtering of problematic changes {0}, result changes {1}", removeChanges, changes.Count);
            return result;
        }
    }
}
