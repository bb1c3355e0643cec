namespace Ellavan.CommonAPI.Common
{
    public class Nt4UserNameParser : UserNameParser
    {
        private static readonly char DomainSeparator = '\\';

        public Nt4UserNameParser() : base(DomainSeparator)
        {
        }

        /// <summary>
        /// A name containing '@' is kept whole with a null Domain, so UPN input never reaches the
        /// backslash split.
        /// </summary>
        protected override void OnParse(string userName)
        {
            if (UpnUserNameParser.HasUpnFormat(userName))
            {
                Domain = null;
                UserName = userName;
                return;
            }

            string[] arr = InternalParse(userName);
            UserName = arr[1];
            Domain = arr[0];
        }
    }
}
