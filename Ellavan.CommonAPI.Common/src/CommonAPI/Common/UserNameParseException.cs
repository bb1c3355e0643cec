// Missing from the tree; written from its callers: UserNameParser.InternalParse throws it for a
// name that is not two non-empty parts, and 004/011 catch it and report its Message.
using System;

namespace Ellavan.CommonAPI.Common
{
    [Serializable]
    public class UserNameParseException : Exception
    {
        public UserNameParseException()
            : base("The user name must be in the form DOMAIN\\user or user@domain.")
        {
        }
    }
}
