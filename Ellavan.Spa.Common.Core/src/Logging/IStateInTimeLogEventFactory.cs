/*
 * Builds log events at common, container and item scope, including item collect events and
 * historical session import events that also carry the session DateTime.
 */
using System;

namespace Ellavan.Spa.Common.Core.Logging
{
	public interface IStateInTimeLogEventFactory
    {
        /// <summary>
        /// Returns the insertion string ids as a plain int array.
        /// </summary>
        int[] GetSpecialInsertionStringIds();

        LogEventInfo GetCommonError(string error);
        LogEventInfo GetCommonWarning(string warning);

        LogEventInfo GetContainerError(string error);
        LogEventInfo GetContainerWarning(string warning);

		LogEventInfo GetItemError(string error);
		LogEventInfo GetItemWarning(string warning);
        LogEventInfo GetItemCollectError(string error);
		LogEventInfo GetItemCollectFailed(string error);
		LogEventInfo GetItemCollectWarning(string error);

        LogEventInfo GetContainerImportHistoricalSessionError(DateTime session, string error);
        LogEventInfo GetItemImportHistoricalSessionWarning(DateTime session, string warning);
        LogEventInfo GetItemImportHistoricalSessionError(DateTime session, string error);
    }
}
