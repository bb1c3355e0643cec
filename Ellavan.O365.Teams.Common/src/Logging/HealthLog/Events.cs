/*
 * Builds the preset health events as EventInfo objects, each with a fixed id, category and level
 * and flags that say which names the writer must add. Ids 2001 and 2002 are the general warning
 * and error; 2003 and 2004 omit the item; 2005 omits the plan. Ids 2006 and 2007 apply to all
 * items; 2010 to 2013 mark task start and completion. Callers pass the result to
 * EventLogWriter.WriteEvent, which inserts the required names and may add 100 to the id.
 */
namespace Ellavan.O365.Teams.Common.Logging.HealthLog
{
    public static class Events
    {
        /// <summary>
        /// Put in the item-name slot when an event concerns every item rather than one.
        /// </summary>
        public const string ALL_ITEMS_GUID = "a3a7b447-337a-4254-917c-06cb684897a2";

        public static EventInfo CommonErrorEvent(string message)
        {
            return new EventInfo(message) { RequireMonitoringPlanName = true, RequireItemName = true, Id = 2002,
                Category = EventCategory.Common, Level = EventLevel.Error };
        }

        public static EventInfo CommonWarningEvent(string message)
        {
            return new EventInfo(message) { RequireMonitoringPlanName = true, RequireItemName = true, Id = 2001,
                Category = EventCategory.Common, Level = EventLevel.Warn };
        }

        /// <summary>
        /// The item name is already the first of two parameters, so the writer adds only the plan
        /// name in front of it.
        /// </summary>
        public static EventInfo CommonErrorEvent(string itemName, string message)
        {
            return new EventInfo(itemName, message) { RequireMonitoringPlanName = true, RequireItemName = true, Id = 2002,
                Category = EventCategory.Common, Level = EventLevel.Error };
        }

        public static EventInfo CommonWarningEvent(string itemName, string message)
        {
            return new EventInfo(itemName, message) { RequireMonitoringPlanName = true, RequireItemName = true, Id = 2001,
                Category = EventCategory.Common, Level = EventLevel.Warn };
        }

        /// <summary>
        /// RequireItemName is left at its default of false, so the writer adds no names and the
        /// message is the only parameter.
        /// </summary>
        public static EventInfo CommonErrorWithoutMonitoringPlan(string message)
        {
            return new EventInfo(message) { RequireMonitoringPlanName = false, Id = 2005,
                Category = EventCategory.Common, Level = EventLevel.Error };
        }

        public static EventInfo CommonWarningAllItemsEvent(string message)
        {
            // Passing two parameters means the writer keeps the all-items id in the item slot and
            // does not add its own item name.
            return new EventInfo(ALL_ITEMS_GUID, message) { RequireMonitoringPlanName = true, RequireItemName = true,
                Id = 2006, Category = EventCategory.Common, Level = EventLevel.Warn };
        }

        public static EventInfo CommonErrorAllItemsEvent(string message)
        {
            return new EventInfo(ALL_ITEMS_GUID, message) { RequireMonitoringPlanName = true, RequireItemName = true,
                Id = 2007, Category = EventCategory.Common, Level = EventLevel.Error };
        }

        public static EventInfo CommonWarningWithoutItemEvent(string message)
        {
            return new EventInfo(message) { RequireMonitoringPlanName = true, RequireItemName = false, Id = 2003,
                Category = EventCategory.Common, Level = EventLevel.Warn };
        }

        public static EventInfo CommonErrorWithoutItemEvent(string message)
        {
            return new EventInfo(message) { RequireMonitoringPlanName = true, RequireItemName = false, Id = 2004,
                Category = EventCategory.Common, Level = EventLevel.Error };
        }

        /// <summary>
        /// No parameters are given, so the writer adds only the plan name and applies no task-type
        /// prefix.
        /// </summary>
        public static EventInfo StartTaskEvent()
        {
            return new EventInfo() { RequireMonitoringPlanName = true, Id = 2010, Category = EventCategory.Common, Level = EventLevel.Info };
        }

        public static EventInfo TaskSuccessfullyCompletedEvent()
        {
            return new EventInfo() { RequireMonitoringPlanName = true, Id = 2011, Category = EventCategory.Common, Level = EventLevel.Info };
        }

        public static EventInfo TaskCompletedWithErrorsEvent()
        {
            // RequireItemName is not set, so the all-items id stays the last parameter after the
            // plan name is added.
            return new EventInfo(ALL_ITEMS_GUID) { RequireMonitoringPlanName = true, Id = 2013, Category = EventCategory.Common, Level = EventLevel.Error };
        }

        public static EventInfo TaskCompletedWithWarningsEvent()
        {
            return new EventInfo(ALL_ITEMS_GUID) { RequireMonitoringPlanName = true, Id = 2012, Category = EventCategory.Common, Level = EventLevel.Warn };
        }
    }
}
