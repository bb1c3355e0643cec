/*
 * Holds a target, given as either a URL or an id, together with request modes for users, lists and
 * list items. TryConvertFromString parses all of this from a comma separated string. The first
 * field is the target, the second and third are the users and lists modes as integers, and an
 * optional fourth is the list item mode. A string that cannot supply the first three fields yields
 * false and a null result. Otherwise all three modes are set, and the list item mode is defaulted
 * when it is missing.
 */
using System;
using Ellavan.Spa.Common.Core.Configurations;

namespace Ellavan.Spa.Common.Core.Configurations
{
    public class ScRequestMode
    {
        private string url;
        private string id;
        /// <summary>
        /// Set by TryConvertFromString to record which of Url and Id holds the target.
        /// </summary>
        private bool isScContainsUrl;
        private UsersRequestMode usersRequestMode;
        private ListsRequestMode listsRequestMode;
        private ListitemRequestMode listitemRequestMode;

        public string Url
        {
            get { return url; }
            set { url = value; }
        }

        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        public bool IsScContainsUrl
        {
            get { return isScContainsUrl; }
            set { isScContainsUrl = value; }
        }

        public UsersRequestMode UsersRequestMode
        {
            get { return usersRequestMode; }
            set { usersRequestMode = value; }
        }

        public ListsRequestMode ListsRequestMode
        {
            get { return listsRequestMode; }
            set { listsRequestMode = value; }
        }

        public ListitemRequestMode ListitemRequestMode
        {
            get { return listitemRequestMode; }
            set { listitemRequestMode = value; }
        }

        /// <summary>
        /// Input must not be null, because Split is called on it directly. Example: "abc,1,2,x"
        /// gives Id abc, users 1, lists 2, and list items Default, since x does not parse. "abc,1"
        /// returns false because it has fewer than three fields.
        /// </summary>
        public static bool TryConvertFromString(string input, out ScRequestMode scRequestMode)
        {
            string[] inList = input.Split(',');
            int UsersRequestModeInt, ListsRequestModeInt, ListitemRequestModeInt;

            if ((inList.Length < 3) || (int.TryParse(inList[1], out UsersRequestModeInt) == false)
                || (int.TryParse(inList[2], out ListsRequestModeInt) == false))
            {
                scRequestMode = null;
                return false;
            }

            // The casts accept any integer, including values that no enum member defines.
            scRequestMode = new ScRequestMode
            {
                UsersRequestMode = (UsersRequestMode)UsersRequestModeInt,
                ListsRequestMode = (ListsRequestMode)ListsRequestModeInt
            };

            // A first field starting with http is stored in Url and anything else in Id, so
            // exactly one of the two is set.
            scRequestMode.IsScContainsUrl = inList[0].StartsWith("http");
            if (scRequestMode.IsScContainsUrl)
            {
                scRequestMode.Url = inList[0];
            }
            else
            {
                scRequestMode.Id = inList[0];
            }

            // The fourth field is optional, and any fields after it are ignored.
            if ((inList.Length < 4) || (int.TryParse(inList[3], out ListitemRequestModeInt) == false))
            {
                scRequestMode.ListitemRequestMode = ListitemRequestMode.Default;
            }
            else
            {
                scRequestMode.ListitemRequestMode = (ListitemRequestMode)ListitemRequestModeInt;
            }

            return true;
        }
    }
}
