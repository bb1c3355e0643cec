using System.Diagnostics.CodeAnalysis;

namespace Ellavan.ADA.Common.Validation
{
    public class Nt4UserNameParser : UserNameParser
    {
        [SuppressMessage("Microsoft.Naming", "CA2210:AssembliesShouldHaveValidStrongNames", Justification = "Is false-positive")]
        static readonly char nt4SplittedSymbol = '\\';

        public Nt4UserNameParser()
            : base(nt4SplittedSymbol)
        {
        }

        protected override void OnParse(string userName)
        {
            // Any name with '@' is kept whole as UserName with Domain null, even if it also holds
            // a backslash.
            if (UpnUserNameParser.HasUpnFormat(userName))
            {
                //parse the upn user name format
                Domain = null;
                UserName = userName;
                return;
            }
            
            string[] parsedUserName = InternalParse(userName);
            UserName = parsedUserName[1];
            Domain = parsedUserName[0];
        }
    }
}
