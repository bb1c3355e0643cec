/*
 * Answers false to both lookups for any input, so nothing passed to it is reported as omitted.
 */
using Ellavan.ADA.Common.EllavanLists;

namespace Ellavan.ADA.GroupPolicy
{
    internal class GpOmitContainer : IOmitContainer
    {
        public bool Contains(string propName)
        {
            return false;
        }

        public bool Contains(string classType, string propName)
        {
            return false;
        }
    }
}
