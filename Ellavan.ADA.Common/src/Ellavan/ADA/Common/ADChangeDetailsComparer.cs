using System;
using System.Collections;

namespace Ellavan.ADA.Common
{
    /// <summary>
    /// Written from its caller (ProcessChangesMethods, which sorts a change's details once their
    /// times are final): orders details by the time of the change, earliest first.
    /// </summary>
    public class ADChangeDetailsComparer : IComparer
    {
        public int Compare(object x, object y)
        {
            return DateTime.Compare(((ADChangeDetails)x).when, ((ADChangeDetails)y).when);
        }
    }
}
