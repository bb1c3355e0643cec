/*
 * Base for parsers that split a name at one separator into exactly two non-empty parts. Each
 * subclass's OnParse decides which part is UserName and which is Domain.
 */
using System;

namespace Ellavan.CommonAPI.Common
{
    public abstract class UserNameParser
    {
        /// <summary>
        /// Static so the static InternalParse can reach it, which means it is shared by every
        /// instance.
        /// </summary>
        private static char splitChar;

        private readonly char separator;

        private string userNameValue;

        private string domainValue;

        protected abstract void OnParse(string userName);

        protected UserNameParser(char splitter)
        {
            splitChar = splitter;
            separator = splitter;
        }

        public void Parse(string userName)
        {
            // Restores this instance's separator, because constructing another parser may have
            // overwritten the shared value.
            splitChar = separator;
            OnParse(userName);
        }

        protected static string[] InternalParse(string userName)
        {
            string[] arr = userName.Trim().Split(splitChar);
            // Only one separator with text on both sides passes. For example, "a\b\c", "\b" and
            // "a" all throw.
            if ((arr.Length != 2) || (string.IsNullOrEmpty(arr[0])) || (string.IsNullOrEmpty(arr[1])))
            {
                throw new UserNameParseException();
            }

            return arr;
        }

        public string UserName
        {
            get { return userNameValue; }
            protected set { userNameValue = value; }
        }

        public string Domain
        {
            get { return domainValue; }
            protected set { domainValue = value; }
        }
    }
}
