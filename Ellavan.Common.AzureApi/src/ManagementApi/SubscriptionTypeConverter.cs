/*
 * Maps SubscriptionType values to content-type strings and back, using the same four pairs in both
 * directions so that FromString(TypeToString(t)) returns t for each mapped value.
 */
using System;
using AzureApi.Strings;

namespace Ellavan.Common.AzureApi.ManagementApi
{
    internal static class SubscriptionTypeConverter
    {
        public static string TypeToString(SubscriptionType type)
        {
            switch (type)
            {
                case SubscriptionType.AzureActiveDirectory:
                    return AppStrings.MultipartContentType;

                case SubscriptionType.Exchange:
                    return AppStrings.ContentTypeAuthentication;

                case SubscriptionType.SharePoint:
                    return AppStrings.ExchangeContentType;

                case SubscriptionType.General:
                    return AppStrings.SharePointContentType;
            }

            // Any enum value without a case, such as Unknown, has no string form and throws here.
            throw new InvalidOperationException();
        }

        /// <summary>
        /// Matching is ordinal and case-sensitive, checked in the same order as the switch above.
        /// </summary>
        public static SubscriptionType FromString(string type)
        {
            if (string.CompareOrdinal(type, AppStrings.MultipartContentType) == 0)
                return SubscriptionType.AzureActiveDirectory;

            if (string.CompareOrdinal(type, AppStrings.ContentTypeAuthentication) == 0)
                return SubscriptionType.Exchange;

            if (string.CompareOrdinal(type, AppStrings.ExchangeContentType) == 0)
                return SubscriptionType.SharePoint;

            if (string.CompareOrdinal(type, AppStrings.SharePointContentType) == 0)
                return SubscriptionType.General;

            // Any string that matches none of the four content types, including differently cased
            // ones, maps to Unknown instead of throwing.
            return SubscriptionType.Unknown;
        }
    }
}
