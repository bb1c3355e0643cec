/*
 * Kinds of control access right, stored with the explicit values 1, 256 and 8.
 */
namespace Ellavan.Common.ActiveDirectory
{
    public enum ControlAccessRightType
    {
        PropertySet = 1,
        ExtendedRight = 256,
        ValidatedWrite = 8
    }
}
