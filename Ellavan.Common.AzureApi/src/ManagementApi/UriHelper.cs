/*
 * Builds subscription request URLs: the base form joins host, subscription path, entity and
 * content type, and can append a publisher identifier query value and UTC start and end times.
 */
using System;
using System.Diagnostics;
using AzureApi.Strings;

namespace Ellavan.Common.AzureApi.ManagementApi
{
    internal static class UriHelper
    {
        internal static string AdjustUrlWithPublishedIdentifier(string url, string guid)
        {
            try
            {
                // A URL that already carries the publisher parameter is returned unchanged, so
                // repeated calls do not add it twice.
                if (url.Contains(AppStrings.PublisherEquals))
                    return url;

                var index = url.IndexOf(AppStrings.QuestionPublisherEquals, StringComparison.Ordinal);
                // The separator is chosen by whether that query marker occurs after position zero.
                var separator = index > 0 ? AppStrings.AmpPublisherEquals : AppStrings.QuestionPublisherEquals;

                return url + separator + AppStrings.PublisherEquals + guid;
            }
            catch (Exception ex)
            {
                Trace.TraceInformation(string.Format(AppStrings.FailureToConvertToPulisherIdentifier, ex));
                return url;
            }
        }

        internal static string CreateUri(string entity, SubscriptionType type, bool usePublisherIdentifier, string hostUrl)
        {
            // TypeToString throws for unmapped types, and that exception is not caught here.
            string url = hostUrl + $"{ApiPath.SUBSCRIPTION}/{entity}?"
               + AppStrings.ActionContentType + SubscriptionTypeConverter.TypeToString(type);

            // The entity is also used as the publisher identifier value.
            return usePublisherIdentifier ? AdjustUrlWithPublishedIdentifier(url, entity) : url;
        }

        internal static string CreateUri(
            string entity,
            SubscriptionType type,
            DateTime startTime,
            DateTime endTime,
            bool usePublisherIdentifier,
            string hostUrl)
        {
            // Times are converted to UTC before formatting; values of kind Local or Unspecified
            // are treated as local time by ToUniversalTime.
            return CreateUri(entity, type, usePublisherIdentifier, hostUrl)
                + $"&{AppStrings.ActionStartTime}{startTime.ToUniversalTime().ToString(AppStrings.ZuluDateFormat)}"
                + $"&{AppStrings.ActionEndTime}{endTime.ToUniversalTime().ToString(AppStrings.ZuluDateFormat)}";
        }
    }
}
