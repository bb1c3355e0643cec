/*
 * Flattens Microsoft Graph sign-in records into LogonEventRestricted models, copying most fields
 * directly and deriving the rest through private helpers. The status error code drives both the
 * login status text and the numeric error code. Device details are joined into one string. The
 * creation time string is kept and also parsed to milliseconds. MFA is inferred from the
 * authentication requirement or from the status details. The helpers hold no state, so records can
 * be converted in any order.
 */
using Ellavan.Common.AzureApi.GraphApi.GraphReports;
using Ellavan.O365.AzureAd.GraphApiLogons.Converters;
using Ellavan.Common.Services;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Ellavan.Common.MicrosoftGraph.Models;
using GeoPoint = Ellavan.Common.AzureApi.GraphApi.GraphReports.GeoPoint;

namespace Ellavan.O365.AzureAd.MsGraph.Converter
{
    static class MsGraphSignInConverter
    {
        private const string SignInDateTimeFormat = "yyyy-MM-ddTHH:mm:ssK";

        private const string LoginStatusSuccess = "Success";
        private const string LoginStatusInterrupted = "Interrupted";
        private const string LoginStatusFailure = "Failure";
        private const string LoginStatusUnknown = "Unknown";

        /// <summary>
        /// Each record is converted only when the result is enumerated, so a failure for a bad
        /// element surfaces during iteration, not when this method is called.
        /// </summary>
        internal static IEnumerable<LogonEventRestricted> ConvertToLogonEventRestricted(this IEnumerable<MsGraphSignIn> source)
        {
            foreach (MsGraphSignIn item in source)
                yield return ConvertToLogonEventRestricted(item);
        }

        internal static LogonEventRestricted ConvertToLogonEventRestricted(MsGraphSignIn msGraphSignIn)
        {
            ThrowHelper.ThrowIfNull(msGraphSignIn, nameof(msGraphSignIn));

            // A missing Status gives SigninErrorCode 0 but LoginStatus "Unknown", so a zero code
            // alone does not mean the sign-in succeeded.
            return new LogonEventRestricted()
            {
                AppDisplayName = msGraphSignIn.AppDisplayName,
                AppId = msGraphSignIn.AppId,
                DeviceInformation = ComputeDeviceInformation(new string[] { msGraphSignIn.DeviceDetail?.DisplayName,
                                msGraphSignIn.DeviceDetail?.OperatingSystem, msGraphSignIn.DeviceDetail?.Browser }),
                FailureReason = msGraphSignIn.Status?.FailureReason,
                GeoCoordinates = new GeoPoint
                {
                    Latitude = msGraphSignIn.Location?.GeoCoordinates?.Latitude,
                    Longitude = msGraphSignIn.Location?.GeoCoordinates?.Longitude,
                },
                Id = msGraphSignIn.ObjectId,
                IpAddress = msGraphSignIn.IpAddress,
                Location = new Common.AzureApi.GraphApi.GraphReports.Location
                {
                    City = msGraphSignIn.Location?.City,
                    Country = msGraphSignIn.Location?.Country,
                    State = msGraphSignIn.Location?.State,
                },
                LoginStatus = ComputeLoginStatus(msGraphSignIn.Status?.ErrorCode),
                SigninErrorCode = msGraphSignIn.Status?.ErrorCode ?? 0,
                MfaRequired = ComputeMfaRequired(msGraphSignIn.AuthenticationRequirement, msGraphSignIn.Status?.AdditionalDetails),
                SigninDateTime = msGraphSignIn.CreatedDateTime,
                SigninDateTimeInMillis = ComputeSignInDateTimeInMilliseconds(msGraphSignIn.CreatedDateTime),
                UserDisplayName = msGraphSignIn.UserDisplayName,
                UserId = msGraphSignIn.UserId,
                UserPrincipalName = msGraphSignIn.UserPrincipalName,
            };
        }

        /// <summary>
        /// Null means no status was reported, 0 is success, the listed codes count as interrupted
        /// and every other code is a failure; for example 50055 gives "Interrupted" and 12345 gives
        /// "Failure".
        /// </summary>
        private static string ComputeLoginStatus(int? errorCode)
        {
            if (!errorCode.HasValue)
            {
                return LoginStatusUnknown;
            }

            switch (errorCode.Value)
            {
                case 0:
                    return LoginStatusSuccess;
                case 50055:
                case 50056:
                case 50140:
                case 16000:
                case 1000002:
                case 50199:
                    return LoginStatusInterrupted;
                default:
                    return LoginStatusFailure;
            }
        }

        private static long ComputeSignInDateTimeInMilliseconds(string createdDateTime)
        {
            // The exact pattern accepts whole seconds only, so a value with fractional seconds, or
            // a null string, gives 0. With RoundtripKind, a trailing "Z" parses as UTC and an
            // offset parses as local time.
            if (!DateTime.TryParseExact(createdDateTime, SignInDateTimeFormat, null, DateTimeStyles.RoundtripKind, out DateTime signInDateTime))
            {
                return 0L;
            }

            return LogonDateTimeConvertor.DateTimeToMilliseconds(signInDateTime);
        }

        private static bool ComputeMfaRequired(string authenticationRequirement, string statusAdditionalDetails)
        {
            // A present requirement decides on its own, so additional details saying MFA was
            // satisfied are ignored whenever the requirement field is set, even to another value.
            if (authenticationRequirement != null)
            {
                return authenticationRequirement.EqualsOrdinalIgnoreCase("multiFactorAuthentication");
            }
            else if (statusAdditionalDetails == null)
            {
                return false;
            }
            else
            {
                return statusAdditionalDetails.StartsWith("MFA requirement satisfied", StringComparison.OrdinalIgnoreCase);
            }
        }

        private static string ComputeDeviceInformation(IEnumerable<string> parts)
        {
            StringBuilder builder = new StringBuilder(64);
            foreach (string part in parts)
            {
                if (part == null)
                {
                    continue;
                }

                builder.Append(part);
                builder.Append(';');
            }

            // Drops the trailing separator, so "Laptop", null, "Chrome" becomes "Laptop;Chrome".
            // Empty strings are not skipped, so two empty parts and a null give ";" rather than
            // null.
            if (builder.Length >= 1)
            {
                builder.Length--;
            }

            // Gives null when every part was null, or when the only non-null part was an empty
            // string.
            if (builder.Length == 0)
            {
                return null;
            }

            return builder.ToString();
        }

    }
}
