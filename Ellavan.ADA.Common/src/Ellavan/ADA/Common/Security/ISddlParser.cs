/*
 * An abstract class rather than an interface; it returns the SDDL with SID strings replaced.
 */
namespace Ellavan.ADA.Common.Security
{
    public abstract class ISddlParser
    {
        public abstract string ReplaceSidStrings(string sddl);
    }
}
