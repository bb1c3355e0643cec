/*
 * Event kinds as explicit long values; None is zero and Test is one.
 */
namespace Ellavan.SQLA.EventsLibrary.Common
{
    public enum EventType : long {
        None = 0,
        Test = 1,
        NtLogon = 2,
        SqlLogon = 3,
        NtFailedLogon = 4,
        SqlFailedLogon = 5,
        ReadAccess = 6,
        ReadAccessDb = 7,
        Dml = 8
    }
}
