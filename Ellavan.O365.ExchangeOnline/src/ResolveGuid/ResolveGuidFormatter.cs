/*
 * Combines a name and an account into one display string for a resolved GUID.
 */
namespace Ellavan.O365.ExchangeOnline.ResolveGuid
{
    using System;

    using Ellavan.O365.ExchangeOnline.Resources;

    internal class ResolveGuidFormatter
    {
        internal static String FormatResolvedGuid(String name, String account)
        {
            var isNameEmpty = String.IsNullOrEmpty(name);
            var isAccountEmpty = String.IsNullOrEmpty(account);
            var isFullData = !isNameEmpty && !isAccountEmpty;

            // Callers check that at least one value is present, because both empty throws
            // ArgumentException.
            if (isNameEmpty && isAccountEmpty)
            {
                throw new ArgumentException("Name and account cannot both be empty.");
            }

            if (isFullData)
            {
                // Account "ann1" with name "Ann" yields ann1\Ann. When one part is empty, only the
                // other is returned.
                return $"{account}\\{name}";
            }

            return isNameEmpty
                ? account
                : name;
        }
    }
}
