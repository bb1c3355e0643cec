/*
 * Normalises the casing of principal names. Built-in principals, found by a SID with no account
 * domain, are upper-cased whole. Other names get the part before the first backslash upper-cased
 * and the rest title-cased word by word.
 */
using System.Linq;
using System.Security.Principal;
using System.Text;

namespace Ellavan.Spa.Sit.Collect.PrincipalProcessor {

    internal static class PrincipalHelper {
        public static string FormatName(string name, byte[] binarySid) {
            StringBuilder builder;
            char separator;
            bool capitalizeNext;
            char space;
            bool inDomainPart;
            // Null or empty names come back unchanged.
            if (string.IsNullOrEmpty(name)) {
                return name;
            }

            if (binarySid != null && PrincipalHelper.IsBuiltInPrincipal(binarySid)) {
                return name.ToUpper();
            }

            builder = new StringBuilder(name, name.Length);
            separator = '\\';
            capitalizeNext = true;
            space = ' ';
            // Example: "contoso\JOHN smith" becomes "CONTOSO\John Smith"; a name without a
            // backslash is title-cased from its first character.
            inDomainPart = name.Contains(separator);
            for (var index = 0; index < builder.Capacity; ++index) {
                if (inDomainPart) {
                    if (builder[index] != separator) {
                        builder[index] = PrincipalHelper.ToUpper(builder[index]);
                    }
                    else {
                        // Only the first backslash ends the domain part; any later one is treated
                        // as an ordinary character.
                        inDomainPart = false;
                        capitalizeNext = true;
                    }
                }
                else {
                    if (capitalizeNext) {
                        builder[index] = PrincipalHelper.ToUpper(builder[index]);
                    }
                    else {
                        builder[index] = PrincipalHelper.ToLower(builder[index]);
                    }

                    // Only a plain space starts a new word, so "mary-jane" becomes "Mary-jane".
                    capitalizeNext = builder[index] == space;
                }
            }

            return builder.ToString();
        }

        private static bool IsBuiltInPrincipal(byte[] sid) {
            // AccountDomainSid is null for SIDs outside an account domain, such as well-known
            // built-in ones.
            return new SecurityIdentifier(sid, 0).AccountDomainSid == null;
        }

        private static char ToLower(char c) {
            return char.ToLower(c);
        }

        private static char ToUpper(char c) {
            return char.ToUpper(c);
        }
    }
}
