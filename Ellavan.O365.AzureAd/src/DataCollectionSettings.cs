/*
 * Holds four timestamps for data collection: the diff query dump, MAPI logon events, the Exchange
 * audit log and Graph API logons. The XmlRoot attribute names the root element used when
 * XmlSerializer writes the object, and each public property becomes an element under it.
 */
using System;
using Ellavan.Common.Services.Time;

namespace Ellavan.O365.AzureAd
{
    [System.Xml.Serialization.XmlRoot("AzureAdDataCollectionSettings")]
    public class DataCollectionSettings
    {
        /// <summary>
        /// The fields start at DateTime.MinValue, so a new instance has all four times set to that
        /// value.
        /// </summary>
        DateTime _diffQueryDumpTime;
        DateTime _mapiLastEventTimeWritten;
        DateTime _exchangeAuditLogTimeWritten;
        DateTime _graphApiLogonTimeWritten;

        public DateTime DiffQueryDumpTime
        {
            get { return _diffQueryDumpTime; }
            set { _diffQueryDumpTime = value; }
        }

        public DateTime MapiLastEventTimeWritten
        {
            get { return _mapiLastEventTimeWritten; }
            set { _mapiLastEventTimeWritten = value; }
        }

        public DateTime ExchangeAuditLogTimeWritten
        {
            get { return _exchangeAuditLogTimeWritten; }
            set { _exchangeAuditLogTimeWritten = value; }
        }

        public DateTime GraphApiLogonTimeWritten
        {
            get { return _graphApiLogonTimeWritten; }
            set { _graphApiLogonTimeWritten = value; }
        }

        /// <summary>
        /// Formats each time as ISO 8601 for trace output, for example when default settings are
        /// logged after a failed load.
        /// </summary>
        public override string ToString()
        {
            return "diffQuery data dump time=" 
                 + DateTimeFunctions.DateTimeToIso8601String(DiffQueryDumpTime)
                 + "; Mapi logon date=" 
                 + DateTimeFunctions.DateTimeToIso8601String(MapiLastEventTimeWritten)
            + "; Exchange audit log date=" 
                  + DateTimeFunctions.DateTimeToIso8601String(ExchangeAuditLogTimeWritten)
            + "; Graph API logon date="
                  + DateTimeFunctions.DateTimeToIso8601String(GraphApiLogonTimeWritten);
        }
    }
}
