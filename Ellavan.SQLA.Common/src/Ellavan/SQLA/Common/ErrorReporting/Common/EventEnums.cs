// Written from its callers (EventWriter, EventLogListener, EventEqualityComparer, 153 SitEventWriter,
// 173 SitWindowsService); the original enums were lost.
namespace Ellavan.SQLA.Common.ErrorReporting.Common
{
    /// <summary>
    /// Event log instance IDs. The numbers follow the product's health-log numbering (131 HealthLog
    /// Events: 2001/2002 per item, 2006/2007 for all items, 2010-2013 task start and end).
    /// </summary>
    public enum LorveraEventId
    {
        TargetWarningEventId = 2001,
        TargetErrorEventId = 2002,
        CommonWarningEventId = 2006,
        CommonErrorEventId = 2007,
        StartTaskEventId = 2010,
        TaskCompletedSuccessfullyEventId = 2011,
        TaskCompletedWithWarningsEventId = 2012,
        TaskCompletedWithErrorsId = 2013,
        EmptyItems = 2020,
        EmptyItemsText = 2021,
        EmptyItemsInContainer = 2022,
        EmptyItemsInContainerText = 2023,
        EmptyItem = 2024,
        EmptyItemText = 2025,
        ServiceActionsAuditArchiveSaticPolicyImportedSuccess = 2030,
        ServiceActionsSaticExitHost = 2031,
    }

    /// <summary>
    /// SQLA message IDs handed to <c>IEventMessageFactory</c>.
    /// </summary>
    public enum SqlaEventId
    {
        None = 0,
        Unknown = 1,
    }

    public enum EventType
    {
        Information = 0,
        Warning = 1,
        Error = 2,
        NAInformational = 3,
    }
}
