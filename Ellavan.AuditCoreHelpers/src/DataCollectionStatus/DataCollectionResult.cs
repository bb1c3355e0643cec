/*
 * Mutable record of one data collection outcome: its state, the time of that status and a
 * free-text description. ToString renders it in a two-line form for logging.
 */
using Ellavan.Common.Services.Time;
using System;

namespace Ellavan.AuditCoreHelpers.DataCollectionStatus
{
    public class DataCollectionResult
    {
        private ManagedObjectsDataCollectionState _state;

        public ManagedObjectsDataCollectionState State
        {
            get { return _state; }
            set { _state = value; }
        }

        private string _description;

        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        private DateTime _statusDateTime;

        public DateTime StatusDateTime
        {
            get { return _statusDateTime; }
            set { _statusDateTime = value; }
        }

        public DataCollectionResult(ManagedObjectsDataCollectionState state, DateTime statusDateTime, string description)
        {
            State = state;
            StatusDateTime = statusDateTime;
            Description = description;
        }

        public override string ToString()
        {
            // Example: state S, a time and description "d" give "Status State [S], Time [t]", then
            // CRLF and " Description [d ]". t is the time formatted by DateTimeFunctions, and the
            // space before the last bracket is part of the format.
            return string.Format("Status State [{0}], Time [{1}]" + "\r\n" + " Description [{2} ]", State, DateTimeFunctions.DateTimeToIso8601String(StatusDateTime), Description);
        }
    }
}
