using System.ComponentModel;
using System.Reflection;

namespace Ellavan.O365.Teams.Collector.AzureAD.Inegration
{
    // Names of the Azure AD broker service's requests, attributes and result nodes, as the Teams
    // SIT connector sends and reads them. Each value is its own name.

    public static class AzureAdService
    {
        public const string TeamsSit = "TeamsSit";
    }

    public static class apiVersion
    {
        public const string TsafVersion = "TsafVersion";
    }

    public static class AzureAdRequestAction
    {
        public const string TsafGetEffectivePoliciesSit = "TsafGetEffectivePoliciesSit";
        public const string TsafCancelGetEffectivePolicies = "TsafCancelGetEffectivePolicies";
        public const string TsafWaitGetEffectivePolicies = "TsafWaitGetEffectivePolicies";
        public const string TsafGetEffectivePoliciesByTimeSnapshotSit = "TsafGetEffectivePoliciesByTimeSnapshotSit";
        public const string GetSitCollectionResult = "GetSitCollectionResult";
        public const string TsafGetUserCount = "TsafGetUserCount";
    }

    public static class AzureAdRequestAttribute
    {
        public const string StateInTime = "StateInTime";
        public const string RequestTimeout = "RequestTimeout";
        public const string Since = "Since";
        public const string EffectivePoliciesTime = "EffectivePoliciesTime";
        public const string ObjectsBatchSize = "ObjectsBatchSize";
        public const string SnapshotTime = "SnapshotTime";
        public const string UserCount = "UserCount";
    }

    public static class AzureAdResponseAttribute
    {
        public const string versionInfo = "versionInfo";
        public const string versionReq = "versionReq";
        public const string EntitiesOverflow = "EntitiesOverflow";
        public const string ResumeTimeOffset = "ResumeTimeOffset";
        public const string CommandResultNode = "CommandResultNode";
        public const string SnapshotCollectionCommand = "SnapshotCollectionCommand";
        public const string Status = "Status";
        public const string Description = "Description";
        public const string ErrorList = "ErrorList";
    }

    // Node and value names of the Teams activity records that the Azure activity updater reshapes;
    // GetDescription gives the text the records carry.

    public enum SubNodeName
    {
        [Description("PollOptions")] PollOptions,
        [Description("ExtendedGeneralInformation")] ExtendedGeneralInformation,
        [Description("Approval requestor")] ApprovalRequestor
    }

    public enum TeamMemberRole
    {
        [Description("Owner")] Owner,
        [Description("Guest")] Guest
    }

    public enum TeamVisibility
    {
        [Description("Private")] Private,
        [Description("Public")] Public
    }

    public static class EnumDescriptionExtensions
    {
        /// <summary>
        /// The member's <see cref="DescriptionAttribute"/> text, or its name when it has none.
        /// </summary>
        public static string GetDescription(this System.Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            return field?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? value.ToString();
        }
    }
}
