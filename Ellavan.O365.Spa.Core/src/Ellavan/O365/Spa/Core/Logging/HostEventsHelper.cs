/*
 * Builds LogEventInfo descriptors for host, service, configuration, email, SIT and AIC events,
 * each pairing a fixed numeric Id with a Category and a severity Level. Callers pick a factory,
 * get back a fresh object and hand it to logging code elsewhere; no state is shared between calls.
 * Factories that take text run the error or warning part through EventsHelper.Normalize and pass
 * it to the LogEventInfo constructor, while item names, sessions and recipients go in unchanged
 * ahead of it. Ids are drawn from 2010-2013 and 3101-3139, and no two factories use the same Id.
 */
using System;
using Ellavan.Spa.Common.Core.Logging;

namespace Ellavan.O365.Spa.Core.Logging
{
    /// <summary>
    /// Holds no instance state; each factory builds its result from constants plus its arguments,
    /// so calls need no set-up and no particular order.
    /// </summary>
    public static class HostEventsHelper
    {
        /// <summary>
        /// Holds a single id, 2020, which none of the factories in this class assigns to an event.
        /// </summary>
        public static int[] HostSpecialInsertionStringIds = new[] { 2020 };

        #region HostEvents (2000-2999)

        /// <summary>
        /// Returns a new object on each call, so a caller that changes Id, Category or Level on it
        /// does not affect later events. Id 2010 opens the collection group: a start event at Info,
        /// then completion events 2011-2013 whose Level rises from Info to Warn to Error.
        /// </summary>
        public static LogEventInfo GetCollectionStartEvent()
        {
            return new LogEventInfo
            {
                Id = 2010,
                Category = 1,
                Level = LogEventLevel.Info
            };
        }

        public static LogEventInfo GetCollectionCompleteSuccessEvent()
        {
            return new LogEventInfo
            {
                Id = 2011,
                Category = 1,
                Level = LogEventLevel.Info
            };
        }

        public static LogEventInfo GetCollectionCompleteWarningEvent()
        {
            return new LogEventInfo
            {
                Id = 2012,
                Category = 1,
                Level = LogEventLevel.Warn
            };
        }

        public static LogEventInfo GetCollectionCompleteErrorEvent()
        {
            return new LogEventInfo
            {
                Id = 2013,
                Category = 1,
                Level = LogEventLevel.Error
            };
        }

        #endregion

        #region Service Events (3100-3199)

        /// <summary>
        /// Start (3101) and stop (3102) carry no text and share Category 1 and Info level, so only
        /// the Id tells them apart.
        /// </summary>
        public static LogEventInfo GetStartServiceEvent()
        {
            return new LogEventInfo
            {
                Id = 3101,
                Category = 1,
                Level = LogEventLevel.Info
            };
        }

        public static LogEventInfo GetStopServiceEvent()
        {
            return new LogEventInfo
            {
                Id = 3102,
                Category = 1,
                Level = LogEventLevel.Info
            };
        }

        /// <summary>
        /// Differs from GetUnexpectedError below only in Id (3117 versus 3118) and Level: this one
        /// logs at Error, that one at Fatal, so picking between them decides the severity.
        /// </summary>
        public static LogEventInfo GetServiceUnexpectedError(string errorMsg)
        {
            return new LogEventInfo(EventsHelper.Normalize(errorMsg))
            {
                Id = 3117,
                Category = 1,
                Level = LogEventLevel.Error
            };
        }

        #endregion

        #region Configuration Events

        public static LogEventInfo GetUnexpectedError(string errorMsg)
        {
            return new LogEventInfo(EventsHelper.Normalize(errorMsg))
            {
                Id = 3118,
                Category = 1,
                Level = LogEventLevel.Fatal
            };
        }

        /// <summary>
        /// Communication failures with the configuration service are logged at Warn, unlike the
        /// add, upgrade and validate item failures that follow, which log at Error.
        /// </summary>
        public static LogEventInfo GetConfigurationServiceCommunicationError(string errorMsg)
        {
            return new LogEventInfo(EventsHelper.Normalize(errorMsg))
            {
                Id = 3119,
                Category = 1,
                Level = LogEventLevel.Warn
            };
        }

        /// <summary>
        /// The item name goes into the constructor first and unchanged; only the message passes
        /// through EventsHelper.Normalize. The four item factories share this shape with ids
        /// 3106-3109, and removal (3109) is the only one of them logged at Warn.
        /// </summary>
        public static LogEventInfo GetAddItemError(string itemName, string errorMsg)
        {
            return new LogEventInfo(itemName, EventsHelper.Normalize(errorMsg))
            {
                Id = 3106,
                Category = 1,
                Level = LogEventLevel.Error
            };
        }

        public static LogEventInfo GetUpgradeItemError(string itemName, string errorMsg)
        {
            return new LogEventInfo(itemName, EventsHelper.Normalize(errorMsg))
            {
                Id = 3107,
                Category = 1,
                Level = LogEventLevel.Error
            };
        }

        public static LogEventInfo GetValidateItemError(string itemName, string errorMsg)
        {
            return new LogEventInfo(itemName, EventsHelper.Normalize(errorMsg))
            {
                Id = 3108,
                Category = 1,
                Level = LogEventLevel.Error
            };
        }

        public static LogEventInfo GetRemoveItemError(string itemName, string errorMsg)
        {
            return new LogEventInfo(itemName, EventsHelper.Normalize(errorMsg))
            {
                Id = 3109,
                Category = 1,
                Level = LogEventLevel.Warn
            };
        }

        /// <summary>
        /// Takes a single value, normalized the same way as an error message, and reports it at
        /// Warn with Id 3110.
        /// </summary>
        public static LogEventInfo GetDuplicateItemWarning(string itemValue)
        {
            return new LogEventInfo(EventsHelper.Normalize(itemValue))
            {
                Id = 3110,
                Category = 1,
                Level = LogEventLevel.Warn
            };
        }

        /// <summary>
        /// Carries no text, only Id 3111 at Warn.
        /// </summary>
        public static LogEventInfo GetIncompleteSyncTaskEvent()
        {
            return new LogEventInfo
            {
                Id = 3111,
                Category = 1,
                Level = LogEventLevel.Warn
            };
        }

        #endregion

        #region Email Notifications Events

        /// <summary>
        /// Email events are the only ones in Category 4. Both log at Warn, including the unexpected
        /// error, so these factories never produce an Error-level email entry; the recipient is
        /// passed first without normalization.
        /// </summary>
        public static LogEventInfo GetSendEmailError(string recepient, string error)
        {
            return new LogEventInfo(recepient, EventsHelper.Normalize(error))
            {
                Id = 3120,
                Category = 4,
                Level = LogEventLevel.Warn
            };
        }

        public static LogEventInfo GetSendEmailUnexpectedError(string error)
        {
            return new LogEventInfo(EventsHelper.Normalize(error))
            {
                Id = 3121,
                Category = 4,
                Level = LogEventLevel.Warn
            };
        }

        #endregion

        #region SIT Tasks Events

        /// <summary>
        /// Ids 3122-3124 use Category 5, while the SIT events from 3125 onward use Category 1
        /// despite sitting in the same region.
        /// </summary>
        public static LogEventInfo GetCannotDeleteTemporaryDataEvent(string error)
        {
            return new LogEventInfo(EventsHelper.Normalize(error))
            {
                Id = 3122,
                Category = 5,
                Level = LogEventLevel.Warn
            };
        }

        public static LogEventInfo GetOpenReaderError(string error)
        {
            return new LogEventInfo(EventsHelper.Normalize(error))
            {
                Id = 3123,
                Category = 5,
                Level = LogEventLevel.Error
            };
        }

        public static LogEventInfo GetLoadRecordError(string error)
        {
            return new LogEventInfo(EventsHelper.Normalize(error))
            {
                Id = 3124,
                Category = 5,
                Level = LogEventLevel.Error
            };
        }

        /// <summary>
        /// From 3125 to 3130 the SIT factories come in Error/Warn pairs at common, container and
        /// item scope, each taking one message that is normalized before construction.
        /// </summary>
        public static LogEventInfo GetSitCommonError(string error)
        {
            return new LogEventInfo(EventsHelper.Normalize(error))
            {
                Id = 3125,
                Category = 1,
                Level = LogEventLevel.Error
            };
        }

        public static LogEventInfo GetSitCommonWarning(string warning)
        {
            return new LogEventInfo(EventsHelper.Normalize(warning))
            {
                Id = 3126,
                Category = 1,
                Level = LogEventLevel.Warn
            };
        }

        public static LogEventInfo GetSitContainerError(string error)
        {
            return new LogEventInfo(EventsHelper.Normalize(error))
            {
                Id = 3127,
                Category = 1,
                Level = LogEventLevel.Error
            };
        }

        public static LogEventInfo GetSitContainerWarning(string warning)
        {
            return new LogEventInfo(EventsHelper.Normalize(warning))
            {
                Id = 3128,
                Category = 1,
                Level = LogEventLevel.Warn
            };
        }

        public static LogEventInfo GetSitItemError(string error)
        {
            return new LogEventInfo(EventsHelper.Normalize(error))
            {
                Id = 3129,
                Category = 1,
                Level = LogEventLevel.Error
            };
        }

        public static LogEventInfo GetSitItemWarning(string warning)
        {
            return new LogEventInfo(EventsHelper.Normalize(warning))
            {
                Id = 3130,
                Category = 1,
                Level = LogEventLevel.Warn
            };
        }

        /// <summary>
        /// Historical-session events pass the session text first, unnormalized, then the normalized
        /// message; 3131 covers container scope at Error, and 3132 and 3133 cover item scope at
        /// Warn and Error, so this group has no container-level warning.
        /// </summary>
        public static LogEventInfo GetSitContainerImportHistoricalSessionError(string session, string error)
        {
            return new LogEventInfo(session, EventsHelper.Normalize(error))
            {
                Id = 3131,
                Category = 1,
                Level = LogEventLevel.Error
            };
        }

        public static LogEventInfo GetSitItemImportHistoricalSessionWarning(string session, string warning)
        {
            return new LogEventInfo(session, EventsHelper.Normalize(warning))
            {
                Id = 3132,
                Category = 1,
                Level = LogEventLevel.Warn
            };
        }

        public static LogEventInfo GetSitItemImportHistoricalSessionError(string session, string error)
        {
            return new LogEventInfo(session, EventsHelper.Normalize(error))
            {
                Id = 3133,
                Category = 1,
                Level = LogEventLevel.Error
            };
        }

        #endregion

        #region AIC Tasks Events

        /// <summary>
        /// AIC events mirror the SIT pairs at 3134-3139: common, container and item scope, Error
        /// then Warn, all in Category 1 with one normalized message.
        /// </summary>
        public static LogEventInfo GetAicCommonError(string error)
        {
            return new LogEventInfo(EventsHelper.Normalize(error))
            {
                Id = 3134,
                Category = 1,
                Level = LogEventLevel.Error
            };
        }

        public static LogEventInfo GetAicCommonWarning(string warning)
        {
            return new LogEventInfo(EventsHelper.Normalize(warning))
            {
                Id = 3135,
                Category = 1,
                Level = LogEventLevel.Warn
            };
        }

        public static LogEventInfo GetAicContainerError(string error)
        {
            return new LogEventInfo(EventsHelper.Normalize(error))
            {
                Id = 3136,
                Category = 1,
                Level = LogEventLevel.Error
            };
        }

        public static LogEventInfo GetAicContainerWarning(string warning)
        {
            return new LogEventInfo(EventsHelper.Normalize(warning))
            {
                Id = 3137,
                Category = 1,
                Level = LogEventLevel.Warn
            };
        }

        public static LogEventInfo GetAicItemError(string error)
        {
            return new LogEventInfo(EventsHelper.Normalize(error))
            {
                Id = 3138,
                Category = 1,
                Level = LogEventLevel.Error
            };
        }

        /// <summary>
        /// Id 3139 is the highest assigned here; a new event needs an Id not already used in this
        /// class, since nothing in it checks for collisions.
        /// </summary>
        public static LogEventInfo GetAicItemWarning(string warning)
        {
            return new LogEventInfo(EventsHelper.Normalize(warning))
            {
                Id = 3139,
                Category = 1,
                Level = LogEventLevel.Warn
            };
        }

        #endregion
    }
}
