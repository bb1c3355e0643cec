/*
 * Exception for a failed historical session import: its message formats the session time as local
 * time, while HistoricalSessionTime returns the value exactly as passed, so it is never null from
 * this constructor.
 */
using System;
using Ellavan.Common.SitLib.Upload.Properties;

namespace Ellavan.Common.SitLib.Upload.Importer
{
    public class SitSessionImportFailureException : Exception
    {
        private readonly DateTime? _historicalSession;

        public SitSessionImportFailureException(DateTime historicalSession) : base(string.Format(Resources.ImportHistoricalAllItemsFailure, historicalSession.ToLocalTime()))
        {
            _historicalSession = historicalSession;
        }

        public DateTime? HistoricalSessionTime
        {
            get { return _historicalSession; }
        }
    }
}
