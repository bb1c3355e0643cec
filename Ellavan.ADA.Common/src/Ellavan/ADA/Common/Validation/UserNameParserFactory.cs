/*
 * Picks the parser by the '@' test: svc@dom gets a UpnUserNameParser, while DOM\svc or any name
 * without '@' gets an Nt4UserNameParser; a null name throws.
 */
namespace Ellavan.ADA.Common.Validation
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
