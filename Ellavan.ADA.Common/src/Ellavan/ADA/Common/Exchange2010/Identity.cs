/*
 * Distinguishes an AD identity (0) from an Exchange identity (1).
 */
namespace Ellavan.ADA.Common.Exchange2010
{
    public enum Identity
    {
        AD = 0,
        Exchange = 1
    }
}
