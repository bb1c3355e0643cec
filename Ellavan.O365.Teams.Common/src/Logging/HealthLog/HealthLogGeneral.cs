/*
 * Defines the health log's vocabulary: integer event IDs, one general category, four severity
 * levels, and the IHealthLog contract that takes events and reports a summary keyed by level.
 */
using System;
using System.Collections.Generic;
using System.Reflection;


namespace Ellavan.O365.Teams.Common.Logging.HealthLog
{
    public static class EventId
    {
        public const Int32 COMMON_WARNING = 2001;
        public const Int32 COMMON_ERROR = 2002;
        public const Int32 COMMON_WARNING_WITHOUT_ITEMS = 2003;
        public const Int32 COMMON_ERROR_WITHOUT_ITEMS = 2004;
        public const Int32 COMMON_ERROR_WITHOUT_MONITORING_PLAN = 2005;
        public const Int32 COMMON_WARNING_WITHOUT_ITEM = 2006;
        public const Int32 COMMON_ERROR_WITHOUT_ITEM = 2007;

        /// <summary>
        /// Task lifecycle IDs sit in 2010–2013: one start event, then one of three completion
        /// outcomes.
        /// </summary>
        public const Int32 START_TASK = 2010;
        public const Int32 TASK_COMPLETED_SUCCESSFULLY = 2011;
        public const Int32 TASK_COMPLETED_WARNING = 2012;
        public const Int32 TASK_COMPLETED_ERROR = 2013;

        /// <summary>
        /// SIT_ IDs add 100 to the matching common ID, so 2003 pairs with 2103; no SIT_ entry uses
        /// 2102.
        /// </summary>
        public const Int32 SIT_COMMON_WARNING = 2101;
        public const Int32 SIT_COMMON_WARNING_WITHOUT_ITEMS = 2103;
        public const Int32 SIT_COMMON_ERROR_WITHOUT_ITEMS = 2104;
        public const Int32 SIT_COMMON_WARNING_WITHOUT_MONITORING_PLAN = 2105;
        public const Int32 SIT_COMMON_WARNING_WITHOUT_ITEM = 2106;
        public const Int32 SIT_COMMON_ERROR_WITHOUT_ITEM = 2107;

        public const Int32 SIT_START_TASK = 2110;
        public const Int32 SIT_TASK_COMPLETED_SUCCESSFULLY = 2111;
        public const Int32 SIT_TASK_COMPLETED_WARNING = 2112;
        public const Int32 SIT_TASK_COMPLETED_ERROR = 2113;
    }

    public static class EventCategoryId
    {
        public const Int32 CATEGORY_GENERAL = 1;
    }

    public enum EventCategory
    {
        None = 0,
        /// <summary>
        /// Common reuses the EventCategoryId constant, so the enum and the raw ID both equal 1.
        /// </summary>
        Common = EventCategoryId.CATEGORY_GENERAL,
    };

    /// <summary>
    /// Values rise with severity from Info at 0 to Fatal at 3, so levels compare numerically.
    /// </summary>
    public enum EventLevel
    {
        Info = 0,
        Warn = 1,
        Error = 2,
        Fatal = 3
    }

    public interface IHealthLog
    {
        void WriteEvent(EventInfo eventInfo);

        IReadOnlyDictionary<EventLevel, UInt32> GetLoggedEventsSummary();
    }
}
