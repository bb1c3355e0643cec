using System;
using System.Collections.Generic;
using Ellavan.ADA.Common;

namespace Ellavan.ADA.DirSyncMatcher.Pockets
{
    /// <summary>
    /// Sorts raw changes into disjoint output lists by where their details come from.
    /// </summary>
    public interface IPocketChangesSplitter
    {
        /// <summary>
        /// Split raw ad changes by categories. Categories:
        ///  1. ready for matching
        ///  2. with details from others systems
        ///  3. changes of our system
        /// </summary>
        /// <param name="matchingStartTime"></param>
        /// <param name="changes"></param>
        /// <param name="ownSystemChanges"></param>
        /// <param name="otherSystemChanges"></param>
        /// <param name="readyChanges"></param>
        void Split(DateTime matchingStartTime, List<ADChangeElem> changes, out List<ADChangeElem> ownSystemChanges, out List<ADChangeElem> otherSystemChanges, out List<ADChangeElem> readyChanges);
    }
}
