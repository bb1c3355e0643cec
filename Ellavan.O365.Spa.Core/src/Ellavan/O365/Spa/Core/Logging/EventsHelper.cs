/*
 * Builds LogEventInfo records for a fixed set of failure and warning conditions. Each factory
 * pairs a numeric event Id with a TaskCategory cast to int and a LogEventLevel. Most factories
 * pass the caller's message through Normalize first, which strips trailing newlines and periods
 * and replaces a null or empty message with a resource default. The class holds no state, and
 * every call returns a new object that the caller decides when and where to write. Date arguments
 * go through FormatDate, which renders them with the current culture.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using Ellavan.Spa.Common.Properties;
using Ellavan.Spa.Common.Core.Logging;
using c = System.StringComparison;
namespace Ellavan.O365.Spa.Core.Logging
{
    /// <summary>
    /// Every Id is set in one place here, so editing a number changes the Id that every caller's
    /// event carries. The regions group factories by area, and Ids are not always ascending within
    /// a region: the SIT region runs 3229, 3228, 3230.
    /// </summary>
    public static class EventsHelper
    {
		#region Collection cache events
        /// <summary>
        /// This factory uses the Common category at Error level. GetUnexpectedError takes the same
        /// kind of message but uses General at Fatal.
        /// </summary>
        public static LogEventInfo GetCommunicationError(string errorMsg)
        {
            return new LogEventInfo(Normalize(errorMsg))
                   {
                       Id = 3204,
                       Category = (int)TaskCategory.Common,
                       Level = LogEventLevel.Error
                   };
        }

        public static LogEventInfo GetUnexpectedError(string errorMsg)
        {
            return new LogEventInfo(Normalize(errorMsg))
                   {
                       Id = 3205,
                       Category = (int)TaskCategory.General,
                       Level = LogEventLevel.Fatal
                   };
        }

        public static LogEventInfo GetConfigurationServiceCommunicationError(string errorMsg)
        {
            return new LogEventInfo(Normalize(errorMsg))
                   {
                       Id = 3206,
                       Category = (int)TaskCategory.General,
                       Level = LogEventLevel.Error
                   };
        }
        #endregion

        #region Store audit data events

        public static LogEventInfo CannotStoreEventsToAuditArchiveEvent(string errorMsg)
        {
            return new LogEventInfo(Normalize(errorMsg))
                   {
                       Id = 3207,
                       Category = (int)TaskCategory.General,
                       Level = LogEventLevel.Error
                   };
        }

        /// <summary>
        /// No arguments are supplied, so the event carries only its Id, category and level, with no
        /// message text.
        /// </summary>
        public static LogEventInfo GetIncompleteSyncTaskEvent()
        {
            return new LogEventInfo()
                   {
                       Id = 3208,
                       Category = (int)TaskCategory.General,
                       Level = LogEventLevel.Error
                   };
        }
        #endregion

        #region Generate reports events

        /// <summary>
        /// fileName is passed as the first argument exactly as given, and only errorMsg is
        /// normalized, so the file name keeps any trailing period or newline.
        /// </summary>
        public static LogEventInfo CannotCopyEventsFileToReportEvent(string fileName, string errorMsg)
        {
            return new LogEventInfo(fileName, Normalize(errorMsg))
                   {
                       Id = 3211,
                       Category = (int)TaskCategory.Report,
                       Level = LogEventLevel.Error
                   };
        }

        public static LogEventInfo GetCopyEventsFileToReportUnexpectedError(string errorMsg)
        {
            return new LogEventInfo(Normalize(errorMsg))
                   {
                       Id = 3212,
                       Category = (int)TaskCategory.Report,
                       Level = LogEventLevel.Error
                   };
        }

        /// <summary>
        /// This follows the same two-argument pattern as CannotCopyEventsFileToReportEvent: a raw
        /// file name first, then the normalized message.
        /// </summary>
        public static LogEventInfo CannotDeleteEventFileEvent(string fileName, string errorMsg)
        {
            return new LogEventInfo(fileName, Normalize(errorMsg))
                   {
                       Id = 3213,
                       Category = (int)TaskCategory.Report,
                       Level = LogEventLevel.Error
                   };
        }
        public static LogEventInfo CannotDeleteTemporaryDataEvent(string errorMsg)
        {
            return new LogEventInfo(Normalize(errorMsg))
                   {
                       Id = 3214,
                       Category = (int)TaskCategory.Report,
                       Level = LogEventLevel.Error
                   };
        }

        /// <summary>
        /// The unexpected-report, open-reader, load-record and open-position factories are the
        /// Report events raised at Fatal. The other Report events stay at Error.
        /// </summary>
        public static LogEventInfo GetGenerateRepositoryReportUnexpectedError(string errorMsg)
        {
            return new LogEventInfo(Normalize(errorMsg))
                   {
                       Id = 3215,
                       Category = (int)TaskCategory.Report,
                       Level = LogEventLevel.Fatal
                   };
        }

        public static LogEventInfo GetOpenReaderError(string errorMsg)
        {
            return new LogEventInfo(Normalize(errorMsg))
                   {
                       Id = 3216,
                       Category = (int)TaskCategory.Report,
                       Level = LogEventLevel.Fatal
                   };
        }

        public static LogEventInfo GetLoadRecordError(string errorMsg)
        {
            return new LogEventInfo(Normalize(errorMsg))
                   {
                       Id = 3217,
                       Category = (int)TaskCategory.Report,
                       Level = LogEventLevel.Fatal
                   };
        }

        public static LogEventInfo CannotDeleteAuditArchiveFileEvent(string errorMsg)
        {
            return new LogEventInfo(Normalize(errorMsg))
                   {
                       Id = 3218,
                       Category = (int)TaskCategory.Report,
                       Level = LogEventLevel.Error
                   };
        }
        public static LogEventInfo GetOpenPositionFileError(string errorMsg)
        {
            return new LogEventInfo(Normalize(errorMsg))
                   {
                       Id = 3220,
                       Category = (int)TaskCategory.Report,
                       Level = LogEventLevel.Fatal
                   };
        }

		#endregion

		#region Process collections events

        /// <summary>
        /// Load and save cache failures, 3221 and 3222, are both Error level in Common, so only the
        /// Id tells them apart.
        /// </summary>
        public static LogEventInfo CannotLoadCacheItemsEvent(string collectionName, string errorMsg)
        {
            return new LogEventInfo(Normalize(errorMsg))
                   {
                       Id = 3221,
                       Category = (int)TaskCategory.Common,
                       Level = LogEventLevel.Error
                   };
        }

        public static LogEventInfo CannotSaveCacheItemsEvent(string collectionName, string errorMsg)
        {
            return new LogEventInfo(Normalize(errorMsg))
                   {
                       Id = 3222,
                       Category = (int)TaskCategory.Common,
                       Level = LogEventLevel.Error
                   };
        }
        
        /// <summary>
        /// errorMsg is passed unchanged rather than through Normalize, so a null, empty or
        /// period-terminated message reaches the event as given.
        /// </summary>
        internal static LogEventInfo GetGenericErrorEvent(string errorMsg)
        {
            return new LogEventInfo(errorMsg)
                   {
                       Id = 3223,
                       Category = (int)TaskCategory.Common,
                       Level = LogEventLevel.Fatal
                   };
        }

		#endregion

		#region Subscriptions events

        /// <summary>
        /// Both subscription setup events take no arguments and are raised as Fatal in General.
        /// </summary>
        public static LogEventInfo GetInvalidSubscriptionConfigurationEvent()
        {
            return new LogEventInfo()
                   {
                       Id = 3224,
                       Category = (int)TaskCategory.General,
                       Level = LogEventLevel.Fatal
                   };
        }

        public static LogEventInfo CannotSetSubscription()
        {
            return new LogEventInfo()
                   {
                       Id = 3225,
                       Category = (int)TaskCategory.General,
                       Level = LogEventLevel.Fatal
                   };
        }

        /// <summary>
        /// Both bounds are turned into text before the event is built, so the event carries strings
        /// rather than DateTime values, and their form depends on the culture when this is called.
        /// </summary>
        public static LogEventInfo CannotGetSubscriptionContentEvents(DateTime startTime, DateTime endTime)
        {
            return new LogEventInfo(FormatDate(startTime), FormatDate(endTime))
                   {
                       Id = 3226,
                       Category = (int)TaskCategory.Common,
                       Level = LogEventLevel.Fatal
                   };
        }
        #endregion

        #region AD Lib Get-Object collect events

        /// <summary>
        /// This is the only factory in its region: Common at Error level, with a normalized
        /// message.
        /// </summary>
        public static LogEventInfo GetCollectAuditRecordsUnexpectedError(string errorMsg)
        {
            return new LogEventInfo(Normalize(errorMsg))
                   {
                       Id = 3227,
                       Category = (int)TaskCategory.Common,
                       Level = LogEventLevel.Error
                   };
        }

		#endregion

		#region Sensitive data collection events

        public static LogEventInfo ReceiveSensitiveDataCommonError(string error)
        {
            return new LogEventInfo(Normalize(error))
                   {
                       Id = 3232,
                       Category = (int)TaskCategory.Common,
                       Level = LogEventLevel.Fatal
                   };
        }

        /// <summary>
        /// Both overloads of ReceiveSensitiveDataItemError produce Id 3234. The two-argument one
        /// puts itemValue, not normalized, ahead of the normalized error.
        /// </summary>
        public static LogEventInfo ReceiveSensitiveDataItemError(string itemValue, string error)
        {
            return new LogEventInfo(itemValue, Normalize(error))
                   {
                       Id = 3234,
                       Category = (int)TaskCategory.Common,
                       Level = LogEventLevel.Fatal
                   };
        }

        public static LogEventInfo ReceiveSensitiveDataItemError(string error)
        {
            return new LogEventInfo(Normalize(error))
                   {
                       Id = 3234,
                       Category = (int)TaskCategory.Common,
                       Level = LogEventLevel.Fatal
                   };
        }

		#endregion

		#region SIT collection events

        /// <summary>
        /// In the SIT group, the failed (3229) and error (3228) events are Fatal, while the warning
        /// (3230) is raised at Error level rather than a lower one.
        /// </summary>
        public static LogEventInfo GetCollectSitFailed(string error)
        {
            return new LogEventInfo(Normalize(error))
                   {
                       Id = 3229,
                       Category = (int)TaskCategory.Common,
                       Level = LogEventLevel.Fatal
                   };
		}
			
		public static LogEventInfo GetCollectSitError(string error)
		{
			return new LogEventInfo(Normalize(error))
				   {
					   Id = 3228,
					   Category = (int)TaskCategory.Common,
					   Level = LogEventLevel.Fatal
				   };
		}

		public static LogEventInfo GetCollectSitWarning(string warning)
        {
            return new LogEventInfo(Normalize(warning))
                   {
                       Id = 3230,
                       Category = (int) TaskCategory.Common,
                       Level = LogEventLevel.Error
                   };
        }
		#endregion

			#region AIC collection events

		/// <summary>
		/// The AIC group repeats the SIT pattern: the warning (3238) is at Error, and the failed
		/// (3237) and error (3236) events are Fatal.
		/// </summary>
		public static LogEventInfo GetCollectAicWarning(string warning)
		{
			return new LogEventInfo(Normalize(warning))
				   {
					   Id = 3238,
					   Category = (int)TaskCategory.Common,
					   Level = LogEventLevel.Error
				   };
		}

		public static LogEventInfo GetCollectAicFailed(string error)
		{
			return new LogEventInfo(Normalize(error))
				   {
					   Id = 3237,
					   Category = (int)TaskCategory.Common,
					   Level = LogEventLevel.Fatal
				   };
		}

		public static LogEventInfo GetCollectAicError(string error)
		{
			return new LogEventInfo(Normalize(error))
				   {
					   Id = 3236,
					   Category = (int)TaskCategory.Common,
					   Level = LogEventLevel.Fatal
				   };
		}
		#endregion

		/// <summary>
		/// itemId is passed without Normalize. The event is in General at Error level, even though
		/// the method is named as a warning.
		/// </summary>
		public static LogEventInfo GetUseCustomEndPointsTemplateWarning(string itemId)
        {
            return new LogEventInfo(itemId)
                   {
                       Id = 3235,
                       Category = (int) TaskCategory.General,
                       Level = LogEventLevel.Error
                   };
        }

        /// <summary>
        /// The function works recursively: each pass removes one trailing newline or period and
        /// then normalizes the rest again. It stops when neither suffix remains, or when nothing is
        /// left, in which case it returns the default.
        /// </summary>
        public static string Normalize(string raw)
        {
            // Null and empty map to the resource string. The same happens when stripping leaves
            // nothing: "." becomes "" on the recursive call and returns the default.
            if (string.IsNullOrEmpty(raw))
            {
                return Resources.EventsHelper_DefaultValueForAnEmptyErrorMsg;
            }

            var result = raw;
            // Only the exact Environment.NewLine sequence is matched. On a platform where it is
            // "\n", a trailing "\r" is left in place. The recursive call removes further newlines
            // and any period they exposed; with "\r\n", "Timeout.\r\n" becomes "Timeout." and then
            // "Timeout".
            if (result.EndsWith(Environment.NewLine, c.OrdinalIgnoreCase))
            {
                result = result.Remove(result.Length - Environment.NewLine.Length);
                result = Normalize(result);
            }
            // Mixed suffixes unwind through the recursion. With "\r\n" as the newline,
            // "Error.\r\n." drops the final "." here, then the nested call strips the newline and
            // the remaining period, giving "Error". Likewise "Done..." ends as "Done".
            if (result.EndsWith(@".", c.OrdinalIgnoreCase))
            {
                result = result.Substring(0, result.Length - 1);
                result = Normalize(result);
            }
            return result;
        }

        /// <summary>
        /// CurrentCulture is read at call time, so the same DateTime can produce different text on
        /// threads with different cultures.
        /// </summary>
        private static string FormatDate(DateTime value)
        {
            return value.ToString(CultureInfo.CurrentCulture);
        }
    }
}
