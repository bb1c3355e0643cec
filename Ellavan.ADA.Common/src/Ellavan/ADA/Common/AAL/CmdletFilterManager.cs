/*
 * Returns a new list holding only the events that the filter's Predicate accepts, in their
 * original order.
 */
using Ellavan.ADA.Common.Exchange2010;

using System;
using System.Collections.Generic;

namespace Ellavan.ADA.Common.AAL
{
    public class CmdletFilterManager
    {
        public static  List<AALResult._Event> FilterCmdlets(List<AALResult._Event> cmdlets, ICmdletFilter filter)
        {
            // The input list is copied first, so the caller's list is left unchanged.
            List<AALResult._Event> filteredList = new List<AALResult._Event>(cmdlets);
            filteredList.RemoveAll(a => !filter.Predicate(a));
            return filteredList;
        }
    }
}
