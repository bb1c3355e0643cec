/*
 * Builds an ADObject from an identity with an empty second argument, then fills its fields.
 */
using Ellavan.ADA.Common;

internal static class AdObjectFactory
{
    public static ADObject Create(string identity)
    {
        ADObject adObject = new ADObject(identity, string.Empty);
        adObject.FillFields();
        return adObject;
    }
}
