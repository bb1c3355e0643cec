/*
 * Integer error codes whose hex values exceed int.MaxValue, so unchecked reinterprets the bits as
 * negative ints; for example, 0x80049301 becomes -2147183871.
 */
namespace Ellavan.Interop.EmailNotificationClient
{
    public static class HrCodes
    {
        public const int EN_CANNOT_SEND_EMAIL = unchecked((int)0x80049301);
        public const int EN_CLIENT_INVALID_CONFIGURATION = unchecked ((int) 0x80049302 );
        public const int EN_SENDER_INVALID_CONFIGURATION = unchecked((int)0x80049303);
        public const int EN_CLIENT_INVALID_SUMMARY_DATA = unchecked((int)0x80049304);
        public const int EN_CLIENT_CHUNK_OF_CHANGES_IS_TOO_BIG = unchecked((int)0x80049306);
    }
}
