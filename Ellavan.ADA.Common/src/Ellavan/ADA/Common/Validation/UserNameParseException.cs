using System;

namespace Ellavan.ADA.Common.Validation
{
    /// <summary>
    /// Written from its callers: UserNameParser throws it for a name that is not two non-empty parts,
    /// and AccountUtils reports it as a parse issue with its Message.
    /// </summary>
    [Serializable]
    public class UserNameParseException : Exception
    {
        public UserNameParseException()
            : base("The user name must be in the form DOMAIN\\user or user@domain.")
        {
        }
    }
}
