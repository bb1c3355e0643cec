/*
 * Decides whether two attribute values are equal: multi-valued ones are compared as delimited sets
 * through MultiValue.CompareValues, and single values are unescaped and compared ordinally, so
 * case matters.
 */
using System.DirectoryServices;
using Ellavan.ADA.Common.Utils;

namespace Ellavan.ADA.Common.ActiveDirectoryServices.LDAPOperations
    {
    public class ValuesCommonMethods
        {
        public static bool CompareValues(string a, string b, bool multi, string delimeter)
            {
            if (multi)
                {
                return MultiValue.CompareValues(a, b, delimeter);
                }
            else
                {
                return string.CompareOrdinal(CharacterEscaper.UnescapeString(a), CharacterEscaper.UnescapeString(b)) == 0 ? true : false;
                }
            }
        }
    }
