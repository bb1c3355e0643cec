/*
 * Returns the UPN parser when the name contains '@' and the NT4 parser otherwise. The caller must
 * still call Parse.
 */
namespace Ellavan.CommonAPI.Common
{
    public static class UserNameParserFactory
    {
        public static UserNameParser GetUserNameParser(string userName)
        {
            if (UpnUserNameParser.HasUpnFormat(userName))
            {
                return new UpnUserNameParser();
            }

            return new Nt4UserNameParser();
        }
    }
}
