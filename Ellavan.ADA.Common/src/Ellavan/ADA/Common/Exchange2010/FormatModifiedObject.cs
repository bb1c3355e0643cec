/*
 * Values are fixed explicitly: Canonical is 1 and Other is 1000.
 */
namespace Ellavan.ADA.Common.Exchange2010
{
    public enum FormatModifiedObject
    {
        Canonical = 1,
        Other = 1000
    }
}
