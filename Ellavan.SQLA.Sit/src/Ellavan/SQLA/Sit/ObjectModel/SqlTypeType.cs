/*
 * Three type categories; a default-initialized value is 0 and reads as SYSTEM_DATA_TYPES.
 */
namespace Ellavan.SQLA.Sit.ObjectModel
{
    public enum SqlTypeType
    {
        SYSTEM_DATA_TYPES = 0,
        USER_DEFINED_DATA_TYPES = 1,
        USER_DEFINED_TABLE_TYPES = 2
    }
}
