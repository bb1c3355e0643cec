/*
 * Names three account settings, numbered 0 to 2 by declaration order.
 */
namespace Ellavan.Common.StateInTimeUpload
{
    public enum AccountOptions
    {
        Enabled,
        PwdNotRequired,
        PwdNeverExpires
    }
}
