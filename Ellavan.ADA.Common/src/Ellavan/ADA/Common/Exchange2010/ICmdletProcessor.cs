/*
 * Converts a list of AALResult._Event entries into ADChanges, or a single event into an element or
 * a named detail.
 */
using System.Collections.Generic;

namespace Ellavan.ADA.Common.Exchange2010
{
    public interface ICmdletProcessor
    {
        ADChanges ToADChanges(List<AALResult._Event> lstAalEvents);
        ADChangeElem CmdletToADChangeElem(AALResult._Event ev);
        ADChangeDetails CmdletToADChangeDetails(AALResult._Event ev, string detailName);
    }
}
