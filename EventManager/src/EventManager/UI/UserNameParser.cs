// Part of EventManager, missing from the tree and written from its caller AddScopeItemForm: the
// split of an account name into its domain and user.
using System;

namespace EventManager.UI
{
    public class UserNameParseException : Exception
    {
        public UserNameParseException(string message) : base(message) { }
    }

    /// <summary>Splits "DOMAIN\user" and "user@domain".</summary>
    public class UserNameParser
    {
        public string Domain { get; private set; }
        public string User { get; private set; }

        public virtual void Parse(string accountName)
        {
            var name = accountName ?? string.Empty;
            var slash = name.IndexOf('\\');
            var at = name.LastIndexOf('@');
            if (slash > 0) { Domain = name.Substring(0, slash); User = name.Substring(slash + 1); }
            else if (at > 0) { User = name.Substring(0, at); Domain = name.Substring(at + 1); }
            else throw new UserNameParseException("The account name '" + name + "' holds no domain.");
        }
    }

    public static class UserNameParserFactory
    {
        public static UserNameParser GetUserNameParser(string accountName) => new UserNameParser();
    }

}
