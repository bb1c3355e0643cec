/*
 * Base for parsers that split a user name on one separator into UserName and Domain. Parse copies
 * this instance's separator into the shared static splitter and then calls the subclass OnParse,
 * which relies on InternalParse reading that splitter, so OnParse runs only through Parse.
 */
using System;

namespace Ellavan.ADA.Common.Validation
{
    public abstract class UserNameParser
    {
        /// <summary>
        /// The splitter is static, so every construction overwrites it for all instances; Parse
        /// sets it back to this parser's own separator.
        /// </summary>
        static char userNameSplitter;

        readonly char separator;

        protected UserNameParser(char splitter)
        {
            userNameSplitter = splitter;
            separator = splitter;
        }

        protected abstract void OnParse(string userName);

        public void Parse(string userName)
        {
            userNameSplitter = separator;
            OnParse(userName);
        }

        protected static string[] InternalParse(string userName)
        {
            // Trims outer whitespace before splitting: " a@b " splits on '@' into a and b, while
            // a@b@c gives three parts and throws.
            string[] parsedName = userName.Trim().Split(userNameSplitter);
            if (parsedName.Length != 2 || string.IsNullOrEmpty(parsedName[0]) || string.IsNullOrEmpty(parsedName[1]))
            {
                throw new UserNameParseException();
            }
            return parsedName;
        }

        string userName;

        /// <summary>
        /// UserName and Domain stay null until a Parse succeeds, and keep their old values if a
        /// later Parse throws.
        /// </summary>
        public string UserName
        {
            get
            {
                return userName;
            }
            protected set
            {
                userName = value;
            }
        }

        string domain;

        public string Domain
        {
            get
            {
                return domain;
            }
            protected set
            {
                domain = value;
            }
        }

    }
}
