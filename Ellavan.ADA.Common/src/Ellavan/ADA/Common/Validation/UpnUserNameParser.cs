using System.Linq;

namespace Ellavan.ADA.Common.Validation
{
    public class UpnUserNameParser : UserNameParser
    {
        static readonly char upn = '@';

        public UpnUserNameParser()
            : base(upn)
        {
        }

        /// <summary>
        /// Any '@' anywhere counts; a null name throws.
        /// </summary>
        public static bool HasUpnFormat(string userName)
        {
            return userName.Contains(upn);
        }

        protected override void OnParse(string userName)
        {

            string[] parsedUserName = InternalParse(userName);
            UserName = parsedUserName[0];
            Domain = parsedUserName[1];
        }
    }
}
