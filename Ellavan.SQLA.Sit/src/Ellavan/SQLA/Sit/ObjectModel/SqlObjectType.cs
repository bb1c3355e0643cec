/*
 * Enumerates kinds of database objects, numbered explicitly from 0 to 30. Because the numbers are
 * explicit, inserting a member in the middle does not shift the values of the others. UNKNOWN is
 * 0, the value that default(SqlObjectType) yields. Casting an integer outside 0 to 30 produces an
 * unnamed value rather than an error.
 */
using Ellavan.SQLA.Sit;

namespace Ellavan.SQLA.Sit.ObjectModel
{
    public enum SqlObjectType
    {
        UNKNOWN = 0,
        AGGREGATE_FUNCTION = 1,
        CHECK_CONSTRAINT = 2,
        DEFAULT_CONSTRAINT = 3,
        FOREIGN_KEY_CONSTRAINT = 4,
        SQL_SCALAR_FUNCTION = 5,
        CLR_SCALAR_FUNCTION = 6,
        CLR_TABLE_VALUED_FUNCTION = 7,
        SQL_INLINE_TABLE_VALUED_FUNCTION = 8,
        INTERNAL_TABLE = 9,
        SQL_STORED_PROCEDURE = 10,
        CLR_STORED_PROCEDURE = 11,
        PLAN_GUIDE = 12,
        PRIMARY_KEY_CONSTRAINT = 13,
        RULE = 14,
        SEQUENCE_OBJECT = 15,
        REPLICATION_FILTER_PROCEDURE = 16,
        SYSTEM_TABLE = 17,
        SYNONYM = 18,
        SECURITY_POLICY = 19,
        SERVICE_QUEUE = 20,
        CLR_TRIGGER = 21,
        SQL_TABLE_VALUED_FUNCTION = 22,
        SQL_TRIGGER = 23,
        TABLE_TYPE = 24,
        USER_TABLE = 25,
        UNIQUE_CONSTRAINT = 26,
        VIEW = 27,
        EXTENDED_STORED_PROCEDURE = 28,
        EXTERNAL_TABLE = 29,
        EDGE_CONSTRAINT = 30
    }
}
