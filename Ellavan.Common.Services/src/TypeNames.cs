/*
 * Maps an element kind and its extra type info to a display name. Primitive kinds take the name of
 * the primitive type code, SystemClass takes the label, and Class takes its marker's name. String,
 * Object, StringArray and ObjectArray take their own kind name.
 */
#nullable disable
using System;

internal static class TypeNames
{
    internal static string GetTypeName(
      BinaryElementKind type,
      SlotHolder additionalTypeInformation)
    {
        switch (type)
        {
            case BinaryElementKind.Primitive:
            case BinaryElementKind.PrimitiveArray:
                return additionalTypeInformation.GetSecondaryRecord().ToString();
            // These kinds never read additionalTypeInformation, so it may be null for them.
            case BinaryElementKind.String:
            case BinaryElementKind.Object:
            case BinaryElementKind.StringArray:
                return type.ToString();
            case BinaryElementKind.SystemClass:
                return additionalTypeInformation.GetLabel();
            case BinaryElementKind.Class:
                return additionalTypeInformation.GetMarker().Name();
            case BinaryElementKind.ObjectArray:
                return type.ToString();
            default:
                // Any other kind throws ArgumentOutOfRangeException, carrying the kind as the
                // actual value.
                throw new ArgumentOutOfRangeException(StringLookup.GetString(-1813147773), (object)type, (string)null);
        }
    }
}
