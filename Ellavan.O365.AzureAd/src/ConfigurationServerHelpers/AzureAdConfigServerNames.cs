/*
 * Collects the node and attribute names used to look up Azure AD settings on the configuration
 * server, grouped by node: cloud account info, throttling, summary notification and collected
 * actions.
 */
using System.Diagnostics.CodeAnalysis;

namespace Ellavan.O365.AzureAd.ConfigurationServerHelpers
{
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    internal class AzureAdConfigServerNames
    {
        public static readonly string CloudAccountInfo = "CloudAccountInfo";
        public static readonly string CloudAccountInfoUserName = "UserName";
        public static readonly string CloudAccountInfoPassword = "Password";

        public static readonly string ThrottlingSettingsNodeName = "ThrottlingSettings";

        public static readonly string Coefficient = "Coefficient";

        public static readonly string InitialTimeout = "InitialTimeout";
        public static readonly string IncreaseStep = "IncreaseStep";
        public static readonly string LastDelayTimestamp = "LastDelayTimestamp";

        public static readonly string SummaryNotificationNodeName = "SummaryNotification";
        public static readonly string PeriodInHours = "PeriodInHours";

        public static readonly string Enabled = "Enabled";
        public static readonly string DeliveryTime = "DeliveryTime";

        /// <summary>
        /// Only the three collected-action names are const and the rest are static readonly, so
        /// only these can be used where a compile-time constant is required, such as attribute
        /// arguments or switch case labels.
        /// </summary>
        public const string CollectedActionsNodeName = "CollectedActions";
        public const string CollectedActionsFailedLogonsAttribute = "FailedLogonsEnabled";
        public const string CollectedActionsSuccessfulLogonsAttribute = "SuccessfulLogonsEnabled";
    }
}
