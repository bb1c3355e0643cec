/*
 * Splits a user@domain name at '@' and gives the check that decides whether a name is treated as
 * UPN or NT4.
 */
using System.Linq;

namespace Ellavan.CommonAPI.Common
{
    public class UpnUserNameParser : UserNameParser
    {
        private static readonly char UpnSeparator = '@';

        public UpnUserNameParser() : base(UpnSeparator)
        {
        }

        public static bool HasUpnFormat(string userName)
        {
            // Any '@' counts, so a name with two of them is still reported as UPN and later
            // rejected by InternalParse.
            return userName.Contains(UpnSeparator);
        }

        protected override void OnParse(string userName)
        {
            string[] arr = InternalParse(userName);
            UserName = arr[0];
            Domain = arr[1];
        }
    }
}
