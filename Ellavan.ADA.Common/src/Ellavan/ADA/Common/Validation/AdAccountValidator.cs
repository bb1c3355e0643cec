/*
 * Checks a user name and password against the directory and resolves the name into its other form.
 * Validate picks a parser for the name's format and splits the name into domain and user. Resolve
 * then binds to the Global Catalog of that domain with those credentials and searches first by
 * userPrincipalName, then by sAMAccountName. The found value is stored in Nt4UserName; a
 * resolution failure is traced and rethrown as a plain Exception that carries the original as its
 * inner exception.
 */
using System;
using System.Diagnostics;
using System.DirectoryServices;
using System.Text;
using Ellavan.Common.ActiveDirectory.AdConnectionFactory;
using Ellavan.ADA.Common.Validation;

namespace Ellavan.ADA.Common.Validation
{
    public class AdAccountValidator
    {
        private String nt4UserName;

        public void Validate(String userName, String password)
        {
            Trace.TraceInformation("AD user validation: {0}", userName);

            UserNameParser parser = UserNameParserFactory.GetUserNameParser(userName);
            // Parsing sits outside the try, so parse errors leave Validate with their original
            // type.
            parser.Parse(userName);

            try
            {
                // Nt4UserName receives whatever Resolve returns: the sAMAccountName on a
                // userPrincipalName match, or the userPrincipalName on a sAMAccountName match. On
                // failure it keeps its previous value.
                Nt4UserName = Resolve(parser.Domain, parser.UserName, password, userName);
            }
            catch (Exception e)
            {
                Trace.TraceError(e.Message);
                throw new Exception(e.Message, e);
            }
        }

        #region Public properties

        public String Nt4UserName
        {
            get { return nt4UserName; }
            private set { nt4UserName = value; }
        }
        
        #endregion

        /// <summary>
        /// Builds filter text for exception messages only; the value is inserted unescaped.
        /// </summary>
        private static String SearchFilterValue(String value)
        {
            return String.Format("(userPrincipalName={0})", value);
        }

        /// <summary>
        /// Escapes characters that are special in an LDAP filter value as '\' and two hex digits;
        /// for example "a*b" becomes "a\2ab", so a '*' in a name cannot act as a wildcard.
        /// </summary>
        private static String EscapeFilterValue(String value)
        {
            if (String.IsNullOrEmpty(value))
                return value;

            StringBuilder escaped = new StringBuilder(value.Length);
            foreach (char character in value)
            {
                switch (character)
                {
                    case '\\': escaped.Append(@"\5c"); break;
                    case '*': escaped.Append(@"\2a"); break;
                    case '(': escaped.Append(@"\28"); break;
                    case ')': escaped.Append(@"\29"); break;
                    case '\0': escaped.Append(@"\00"); break;
                    default: escaped.Append(character); break;
                }
            }

            return escaped.ToString();
        }

        private static String Resolve(String domain, String userName, String password, String userNameToResolve)
        {
            // Both the entry and the searcher are disposed when the block exits, including when
            // the bind or a search throws.
            using (DirectoryEntry searchRoot = AdConnectionFactoryCreator.Instance.DirectoryServiceConnectionFactory.
                GetDirectoryEntry("GC://" + domain, userName, password))
            using (DirectorySearcher searcher = AdConnectionFactoryCreator.Instance.DirectoryServiceConnectionFactory.
                GetDirectorySearcher(searchRoot))
            {
                searcher.PropertiesToLoad.Add("sAMAccountName");
                searcher.PropertiesToLoad.Add("userPrincipalName");
                // The first search matches the full original input as a userPrincipalName.
                searcher.Filter = string.Concat("userPrincipalName=", EscapeFilterValue(userNameToResolve));


                SearchResult result = searcher.FindOne();

                if (result != null)
                {
                    if (result.Properties.Contains("sAMAccountName"))
                        return (String)result.Properties["sAMAccountName"][0];

                    // A match without sAMAccountName counts as failure, and the search by
                    // sAMAccountName is then not tried.
                    throw new ArgumentException(SearchFilterValue(userNameToResolve));
                }

                // The same searcher is reused with only the filter changed; this time the parsed
                // user name, without its domain, is matched against sAMAccountName.
                searcher.Filter = string.Concat("sAMAccountName=", EscapeFilterValue(userName));
                result = searcher.FindOne();

                // A match that lacks userPrincipalName falls through to the same ArgumentException
                // as no match at all.
                if (result != null && result.Properties.Contains("userPrincipalName"))
                    return (String)result.Properties["userPrincipalName".ToLower()][0];

                throw new ArgumentException(SearchFilterValue(userNameToResolve));
            }
        }
    }
}
