/*
 * Two int result codes: the first is negative once cast, while the second is positive and needs no
 * unchecked.
 */
namespace Ellavan.Interop.Nla
{
    public static class HrCodes
    {
        public const int NLA_NO_ANY_AVAILABLE_DC = unchecked((int)0x80048013);
        public const int NLA_FWRULE_WAS_SCHEDULED = unchecked((int)0x48327);
    }
}
