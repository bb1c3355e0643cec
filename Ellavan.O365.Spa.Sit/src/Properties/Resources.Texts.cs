// The members of the string resources that the files use and Resources.Designer.cs (generated from a
// .resx that is not in the tree) does not hold, in the designer's own form: each is looked up by its name.
namespace Ellavan.O365.Spa.Sit.Properties {
    internal partial class Resources {
        internal static string TheConfigurationXisNotConfigured => ResourceManager.GetString("TheConfigurationXisNotConfigured", Culture);
        internal static string TheXFileIsRequired => ResourceManager.GetString("TheXFileIsRequired", Culture);
        internal static string ErrorOccuredDuringGettingUsers => ResourceManager.GetString("ErrorOccuredDuringGettingUsers", Culture);
        internal static string CancelReceived => ResourceManager.GetString("CancelReceived", Culture);
        internal static string CancellCollect_CancellAicCollect => ResourceManager.GetString("CancellCollect_CancellAicCollect", Culture);
        internal static string CancellCollect_CancellSitCollect => ResourceManager.GetString("CancellCollect_CancellSitCollect", Culture);
        internal static string CancellCollect_CancellStatisticsCollect => ResourceManager.GetString("CancellCollect_CancellStatisticsCollect", Culture);
        internal static string CollectErrorsWarningsFoundFormat => ResourceManager.GetString("CollectErrorsWarningsFoundFormat", Culture);
        internal static string CollectSitesWithParametersMessageFormat => ResourceManager.GetString("CollectSitesWithParametersMessageFormat", Culture);
        internal static string CollectersManager_CollectItem_CannotCollectNotYetFinished => ResourceManager.GetString("CollectersManager_CollectItem_CannotCollectNotYetFinished", Culture);
        internal static string CollectersManager_CollectItem_CollectionIsNotAvailable => ResourceManager.GetString("CollectersManager_CollectItem_CollectionIsNotAvailable", Culture);
        internal static string CollectersManager_CollectItem_CollectionOfAllHostItemsComplete => ResourceManager.GetString("CollectersManager_CollectItem_CollectionOfAllHostItemsComplete", Culture);
        internal static string CollectersManager_CollectSitStatistics_CollectionDataCopying => ResourceManager.GetString("CollectersManager_CollectSitStatistics_CollectionDataCopying", Culture);
        internal static string CollectersManager_CollectSitStatistics_CollectionStarted => ResourceManager.GetString("CollectersManager_CollectSitStatistics_CollectionStarted", Culture);
        internal static string CollectersManager_CollectSitStatistics_CollectionStatus => ResourceManager.GetString("CollectersManager_CollectSitStatistics_CollectionStatus", Culture);
        internal static string CollectersManager_CollectSitStatistics_ConfigurationNotFound => ResourceManager.GetString("CollectersManager_CollectSitStatistics_ConfigurationNotFound", Culture);
        internal static string CollectersManager_CollectSitStatistics_Exception => ResourceManager.GetString("CollectersManager_CollectSitStatistics_Exception", Culture);
        internal static string CollectersManager_CollectStatistics_CollectionStarted => ResourceManager.GetString("CollectersManager_CollectStatistics_CollectionStarted", Culture);
        internal static string CollectersManager_CollectStatistics_CollectionStatus => ResourceManager.GetString("CollectersManager_CollectStatistics_CollectionStatus", Culture);
        internal static string CollectersManager_CollectStatistics_ConfigurationNotFound => ResourceManager.GetString("CollectersManager_CollectStatistics_ConfigurationNotFound", Culture);
        internal static string CollectersManager_CollectStatistics_Exception => ResourceManager.GetString("CollectersManager_CollectStatistics_Exception", Culture);
        internal static string CollectersManager_HandleException_AtHostItemLevel => ResourceManager.GetString("CollectersManager_HandleException_AtHostItemLevel", Culture);
        internal static string CollectingEndedMessagePrefix => ResourceManager.GetString("CollectingEndedMessagePrefix", Culture);
        internal static string CollectingSiteCollectionMessagePrefix => ResourceManager.GetString("CollectingSiteCollectionMessagePrefix", Culture);
        internal static string FailedToCollectNoGraphApiMetricsNotifications => ResourceManager.GetString("FailedToCollectNoGraphApiMetricsNotifications", Culture);
        internal static string FailedToCollectSiteCollectionSnapshotCollectionAbortedMessageFormatPrefix => ResourceManager.GetString("FailedToCollectSiteCollectionSnapshotCollectionAbortedMessageFormatPrefix", Culture);
        internal static string FailedToCollectSiteListErrorMessageFormat => ResourceManager.GetString("FailedToCollectSiteListErrorMessageFormat", Culture);
        internal static string FailedToCollectStatisticsFormat => ResourceManager.GetString("FailedToCollectStatisticsFormat", Culture);
        internal static string FailedToGetSpoUsersCountFormat => ResourceManager.GetString("FailedToGetSpoUsersCountFormat", Culture);
        internal static string LicenseError_LicenseIsExpired => ResourceManager.GetString("LicenseError_LicenseIsExpired", Culture);
        internal static string MissingPrincipalErrorMessageFormat => ResourceManager.GetString("MissingPrincipalErrorMessageFormat", Culture);
        internal static string MissingPrincipalErrorMessageFormatCreatedBy => ResourceManager.GetString("MissingPrincipalErrorMessageFormatCreatedBy", Culture);
        internal static string MissingPrincipalErrorMessageFormatGroupId => ResourceManager.GetString("MissingPrincipalErrorMessageFormatGroupId", Culture);
        internal static string MissingPrincipalErrorMessageFormatInviteeInvitedBy => ResourceManager.GetString("MissingPrincipalErrorMessageFormatInviteeInvitedBy", Culture);
        internal static string MissingPrincipalErrorMessageFormatInviteePId => ResourceManager.GetString("MissingPrincipalErrorMessageFormatInviteePId", Culture);
        internal static string MissingPrincipalErrorMessageFormatLinkClaimId => ResourceManager.GetString("MissingPrincipalErrorMessageFormatLinkClaimId", Culture);
        internal static string NoSiteCollectionCollectedMessage => ResourceManager.GetString("NoSiteCollectionCollectedMessage", Culture);
        internal static string PrincipalWithSpecifiedIdHasNotBeenFoundErrorMessageFormat => ResourceManager.GetString("PrincipalWithSpecifiedIdHasNotBeenFoundErrorMessageFormat", Culture);
        internal static string SnapshotCollectionAborted => ResourceManager.GetString("SnapshotCollectionAborted", Culture);
        internal static string StopCollect_AicCollectTasks => ResourceManager.GetString("StopCollect_AicCollectTasks", Culture);
        internal static string StopCollect_CancellingResult => ResourceManager.GetString("StopCollect_CancellingResult", Culture);
        internal static string StopCollect_SitCollectTasks => ResourceManager.GetString("StopCollect_SitCollectTasks", Culture);
        internal static string StopCollect_StatisticsCollectTasks => ResourceManager.GetString("StopCollect_StatisticsCollectTasks", Culture);
        internal static string UnexpectedOrNotSupportedAuthModeErrorMessageFormat => ResourceManager.GetString("UnexpectedOrNotSupportedAuthModeErrorMessageFormat", Culture);
    }
}
